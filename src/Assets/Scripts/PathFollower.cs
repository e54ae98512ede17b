/*
 * Drives a rover's transform along a grid route to a target cell. SetDestination gets waypoints
 * from CalculatePath, smooths them into a Catmull-Rom curve when there are four or more, draws
 * them on the LineRenderer and starts pathEnum. CustomUpdate each frame, or ResolvePassedTime to
 * skip ahead, then takes waypoints from that shared enumerator until FinishPath stops. The last
 * destination arguments are stored so OnPathChanged, registered with MapController in Start, can
 * replan while the rover is moving or trapped.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PathFollower : MonoBehaviour
{    
    /// <summary>
    /// Search record per cell in CalculatePath: dist is the accumulated cost, with 2000 meaning
    /// unreached. prev is the cell it was reached from and is valid only when set is true; the
    /// backtrack stops at the first cell whose set is false.
    /// </summary>
    public struct DNode
    {
        public int  dist;
        public Vector2 prev;
        public bool set;
    }
	[HideInInspector]
	public float speed;

	public LineRenderer pathDisplay;

	private MapController mapController;

	private Vector3 destination, curTarget;
	private Vector3 targetForward;
	private Vector2 destCell;
	private int width, length;
	private bool isClearing;
	private float startDistance;
	private RoverController myRover;

	IEnumerable<Vector3> smoothedPath;
	IEnumerator<Vector3> pathEnum;

	/// <summary>
	/// travelDistance is the raw waypoint count times the cell size, not the smoothed curve length,
	/// so the remaining distance and time are estimates.
	/// </summary>
	private float travelDistance, travelledDistance;

	private bool isMoving;
	private bool isTrapped;

	// Use this for initialization
	void Start ()
	{
		mapController = FindObjectOfType<MapController>();
		mapController.AddOnPathChangedHandler( OnPathChanged );
		myRover = GetComponent<RoverController>();
		targetForward = transform.forward;
	}
	public void OnPathChanged()
	{
		if( isMoving || isTrapped )
			SetDestination(destination, destCell, width, length, isClearing);
	}

	public void Stop()
	{
	}

	/// <summary>
	/// Steps speed * _deltaTime units toward curTarget and adds the step to travelledDistance.
	/// Within 0.01 units it snaps onto the waypoint and takes the next one from pathEnum, or
	/// finishes the path when the enumerator is exhausted.
	/// </summary>
	public void CustomUpdate( float _deltaTime )
	{
		if( isMoving )
		{
			// make sure to rotate towards new target before moving
			if( (curTarget - transform.position).magnitude > 0.0f )
				transform.forward = Vector3.MoveTowards(transform.forward, targetForward, speed * _deltaTime);
			
			Vector3 newPos = Vector3.MoveTowards(transform.position, curTarget, speed * _deltaTime);
			travelledDistance += (transform.position - newPos).magnitude;
			transform.position = newPos;
			
			if( (transform.position - curTarget).magnitude <= 0.01f )
			{
				transform.position = curTarget;
				
				if( pathEnum.MoveNext() )
				{
					curTarget = pathEnum.Current;
					
					CalculateTargetForward();
				}
				else
				{
					FinishPath();
				}
			}
		}
	}

	public float GetRemainingDistance()
	{
		return travelDistance - travelledDistance; 
	}

	public float GetRemainingTime()
	{
		return GetRemainingDistance() / speed;
	}
	// Update is called once per frame
	void Update ()
	{
		CustomUpdate(Time.deltaTime);
	}

	public bool IsMoving()
	{
		return isMoving;
	}

	/// <summary>
	/// Straight-line distance still to go, as a fraction of startDistance, so it falls from 1
	/// toward 0: startDistance 10 with 4 units left gives 0.4. A zero startDistance returns 0
	/// instead of dividing.
	/// </summary>
	public float GetProgress()
	{
		if( startDistance == 0.0f )
			return 0.0f;
		else
			return (destination - transform.position).magnitude / startDistance;
	}

	/// <summary>
	/// Collapses the line to two points at the origin. It snaps onto the destination if within 0.01
	/// units and not trapped, or reports the rover stuck if trapped.
	/// </summary>
	void FinishPath()
	{
		// clear path
		pathDisplay.SetVertexCount(2);
		pathDisplay.SetPosition(0, Vector3.zero);
		pathDisplay.SetPosition(1, Vector3.zero);

		if( CheckIsAtDestination() && !isTrapped )
			transform.position = destination;
		else if( isTrapped )
			myRover.MarkAsStuck();

		isMoving = false;
	}

	public bool IsTrapped()
	{
		return isTrapped && !isMoving;
	}

	public bool CheckIsAtDestination() 
	{
		if( (transform.position - destination).magnitude <= 0.01f )
			return true;

		return false;
	}

	public void Clear()
	{
		destination = transform.position;
		isMoving = false;
	}

	/// <summary>
	/// Faces curTarget at once. Vector3.Normalize yields zero for a near-zero offset, and in that
	/// case the current facing is kept as the target.
	/// </summary>
	void CalculateTargetForward()
	{
		// calculate the forward vector
		Vector3 push = Vector3.Normalize(curTarget - transform.position);
		
		if( push.sqrMagnitude > 0.0f )
		{
			transform.forward = targetForward = push;
        }
		else
		{
			targetForward = transform.forward;
		}	
	}

	public void SetDestination(Vector3 _destination, Vector2 _destCell, int _width, int _length, bool _isClearingDebris)
	{
		if( isTrapped )
		{
			if( myRover == null )
				myRover = GetComponent<RoverController>();
			myRover.MarkAsUnstuck();
			isTrapped = false;
		}

		if( mapController == null )
			mapController = FindObjectOfType<MapController>();

		Vector2 myCell = mapController.GetCellFromWorldPos(transform.position);

		// Same cell: teleport and stop without a search; the stored destination fields keep their
		// old values.
		if( (int)myCell.x == (int)_destCell.x && (int)myCell.y == (int)_destCell.y )
		{
			isMoving = false;
			transform.position = _destination;
			return;
		}

		destCell = _destCell;
		width = _width;
		length = _length;
		isClearing = _isClearingDebris;
		destination = _destination;

		Vector3[] path;

		// True when the destination was never reached; the path then leads to the last cell the
		// search expanded.
		isTrapped = CalculatePath(out path, transform.position, destination, _destCell, _width, _length, _isClearingDebris);
		// create interpolated curve
		smoothedPath = ( path.Length < 4 ) ? path  : Interpolate.NewCatmullRom(path, 20, false);

		pathEnum = smoothedPath.GetEnumerator();

		// start path following
		pathEnum.MoveNext();
		curTarget = pathEnum.Current;

		// fill out the linerenderer information
		pathDisplay.SetVertexCount(smoothedPath.Count());
		pathDisplay.SetPositions(smoothedPath.ToArray());

		// calculate the forward vector
		CalculateTargetForward();

		isMoving = true;

		startDistance = (destination - transform.position).magnitude;

		travelDistance = path.Length * mapController.GetCellSize();
		travelledDistance = 0.0f;
    }

	static Vector2 StepCellInDirection( int _direction, Vector2 _cell )
	{
		Vector2 newCell = _cell;

		if( _direction == (int)Direction.RIGHT )
		{
			newCell += new Vector2(1, 0);
		}
		else if( _direction == (int)Direction.TOP )
		{
			newCell += new Vector2(0, 1);
		}
		else if( _direction == (int)Direction.LEFT )
		{
			newCell += new Vector2(-1, 0);
		}
		else
		{
			newCell += new Vector2(0, -1);
		}

		return newCell;
	}

	/// <summary>
	/// Grid search run like Dijkstra, except that each step costs the rounded world distance from
	/// the entered cell to the goal, which favours cells near the goal. Returns true (trapped) when
	/// the destination cell never got a predecessor.
	/// </summary>
	static public bool CalculatePath(out Vector3[] _path, Vector3 _startPos, Vector3 _destination, Vector2 _destCell, int _width, int _length, bool _isClearingDebris)
	{
		List<Vector3> pathFinding = new List<Vector3>();

		MapController mapController = FindObjectOfType<MapController>();

		Vector2 curCell = mapController.GetCellFromWorldPos(_startPos);

		Vector2 destCell = _destCell;
		DNode[] path = new DNode[mapController.widthInCells * mapController.lengthInCells];

		bool[,] open = new bool[mapController.widthInCells, mapController.lengthInCells];

		List<Vector2> cellCheck = new List<Vector2>();

        //clear everything
		int x, y;
		for( x = 0; x < mapController.widthInCells; x++ )
		{
			for( y = 0; y < mapController.lengthInCells; y++ )
			{
				path[y * mapController.widthInCells + x].dist = 2000;
				path[y * mapController.widthInCells + x].prev = Vector2.zero;
				path[y * mapController.widthInCells + x].set = false;

				bool isDestCell = ( x == (int)destCell.x && y == (int)destCell.y );
				bool isWalkable = ( x != (int)curCell.x || y != (int)curCell.y ) &&
								  ( mapController.GetPathStateAtCellForRovers(x, y) != MapCellPathState.IMPASSABLE || isDestCell ) &&
								  ( !mapController.HasDebris(x, y) || (_isClearingDebris && isDestCell) );

				// open is true for cells that may not be queued: blocked ones, the start cell and,
				// later, cells already in cellCheck. The destination counts as walkable even if
				// impassable, and even with debris when clearing debris.
				open[x, y] = !isWalkable;
			}
		}

		x = (int)curCell.x;
		y = (int)curCell.y;
        //set first value to 0
		path[y * mapController.widthInCells + x].dist = 0;
		open[x, y] = true;

		Vector3 neighborPos;
		int newDist = 0;
		int cellIndex = 0;
		int curDist = 0;

		Vector3 goalPos = mapController.GetWorldPosFromCell((int)destCell.x, (int)destCell.y, 1, 1);
		do
		{
			x = (int)curCell.x;
			y = (int)curCell.y;
			curDist = path[y * mapController.widthInCells + x].dist;
            // travel in all 4 neighbor directions
            // check if cell is within grid bounds and new int is smaller than the current value
            // if both of those check out then add append the node with the incremented distance to the current node
            // and add the new node to the cellCheck list
			// LEFT Column
			if( x > 1 )
			{
				// The x > 1 and x < widthInCells - 2 bounds, and the same for y, keep every
				// neighbour within 1 to size - 2, so the outer ring of cells is never entered.
				cellIndex = y * mapController.widthInCells + x - 1;

				neighborPos = mapController.GetWorldPosFromCell(x - 1, y, 1, 1);
        		// Example: curDist 5 and a neighbour 3.6 units from the goal give 5 + 4 = 9.
        		newDist = curDist + Mathf.RoundToInt( (neighborPos - goalPos).magnitude );
				if( path[cellIndex].dist > newDist )
				{
					path[cellIndex].dist = newDist;
					path[cellIndex].prev.x = x;
					path[cellIndex].prev.y = y;
					path[cellIndex].set = true;

					if( !open[x - 1, y] )
					{
						cellCheck.Add(new Vector2( x - 1, y) );
						open[x - 1, y] = true;
					}
				}
			}

			// Right
			if( x < mapController.widthInCells - 2 )
			{
				cellIndex = y * mapController.widthInCells + x + 1;

				neighborPos = mapController.GetWorldPosFromCell(x + 1, y, 1, 1);
				newDist = curDist + Mathf.RoundToInt( (neighborPos - goalPos).magnitude );
				if( path[cellIndex].dist > newDist )
				{
					path[cellIndex].dist = newDist;
					path[cellIndex].prev.x = x;
					path[cellIndex].prev.y = y;
					path[cellIndex].set = true;

					if( !open[x + 1, y] )
					{
						cellCheck.Add(new Vector2( x + 1, y) );
						open[x + 1, y] = true;
					}
						
				}
			}

			// Down
			if( y > 1 )
			{
				cellIndex = ( y - 1 ) * mapController.widthInCells + x;

				neighborPos = mapController.GetWorldPosFromCell(x, y - 1, 1, 1);
				newDist = curDist + Mathf.RoundToInt( (neighborPos - goalPos).magnitude );
				if( path[cellIndex].dist > newDist )
				{
					path[cellIndex].dist = newDist;
					path[cellIndex].prev.x = x;
					path[cellIndex].prev.y = y;
					path[cellIndex].set = true;

					if( !open[x, y - 1] )
					{
						cellCheck.Add(new Vector2( x, y - 1) );
						open[x, y - 1] = true;
					}
				}
			}

			// Up
			if( y < mapController.lengthInCells - 2 )
			{
				cellIndex = ( y + 1 ) * mapController.widthInCells + x;

				neighborPos = mapController.GetWorldPosFromCell(x, y + 1, 1, 1);
				newDist = curDist + Mathf.RoundToInt( (neighborPos - goalPos).magnitude );
				if( path[cellIndex].dist > newDist )
				{
					path[cellIndex].dist = newDist;
					path[cellIndex].prev.x = x;
					path[cellIndex].prev.y = y;
					path[cellIndex].set = true;

					if( !open[x, y + 1] )
					{
						cellCheck.Add(new Vector2( x, y + 1) );
						open[x, y + 1] = true;
					}
				}
			}

			// Only queued cells costing under 2000 can be chosen; of equal costs, the earliest in
			// the list wins.
			int smallest = 2000;
			int dist = 0;

			// An empty queue leaves curCell as the last expanded cell, and the backtrack below
			// starts there.
			if( cellCheck.Count == 0 ) break;

			// get index of smallest int on path 
			for( int i = 0; i < cellCheck.Count; i++ )
			{
				dist = path[(int)cellCheck[i].y * mapController.widthInCells + (int)cellCheck[i].x].dist;

				if( dist < smallest )
				{
					curCell = cellCheck[i];
					smallest = dist;
				}
			}

			cellCheck.Remove(curCell);
            // reached the destination, time to build the paths
            if ((int)curCell.x == (int)destCell.x && (int)curCell.y == (int)destCell.y)
            {
                break;
            }
        } while ( true );

		bool trapped = !path[(int)destCell.y * mapController.widthInCells + (int)destCell.x].set;

		// Backtrack via prev. The start cell never gets set because no step lowers its cost of 0,
		// so the loop ends there with pathFinding ordered from goal to start.
		do
		{
			pathFinding.Add( mapController.GetWorldPosFromCell((int)curCell.x, (int)curCell.y, 1, 1));

			// get next int from the current int's pointer
			if( path[(int)curCell.y * mapController.widthInCells + (int)curCell.x].set )
			{
				curCell = path[(int)curCell.y * mapController.widthInCells + (int)curCell.x].prev;
			}
			else
			{
                break;
			}
        } while ( true );

		_path = new Vector3[pathFinding.Count];

		// start building the waypoints from the end to the start
		int pathIndex = 0;
		for( int i = pathFinding.Count - 1; i >= 0; i-- )
		{
			// pathIndex++ runs before the condition, so pathIndex is 1 only for slot 0, which gets
			// the exact _startPos in place of the start cell's centre: [goal, mid, start] becomes
			// [_startPos, mid, goal].
			_path[pathIndex++] = ( pathIndex == 1 ) ? _startPos : pathFinding[i];
		}

		return trapped;
	}

	/// <summary>
	/// Jumps along the path by up to _deltaTime, takes the used time out of _deltaTime, and returns
	/// true once not moving; it does not rotate. Example: speed 2, a waypoint 3 units away and 1
	/// second give nodeTime 1.5, so 1 / 1.5 of the segment, 2 units, is covered.
	/// </summary>
	public bool ResolvePassedTime( ref float _deltaTime )
	{
		float remainingTime = GetRemainingTime();

		if( remainingTime == 0 )
			return true;
		
		float moveTime = Mathf.Min(remainingTime, _deltaTime);

		_deltaTime -= moveTime; // remove the time this step consists of from time passed
		float nodeTime = 0.0f;  // time to pass this node on the path
		Vector3 newPos = transform.position; // store our current position
		
		while( moveTime > 0.01f )
		{
			float deltaDistance = (curTarget - newPos).magnitude; // distance to next waypoint
			nodeTime = deltaDistance / speed; // time to traverse this waypoint

			if( moveTime < nodeTime )
			{
				// calculate percentage that will be traversed
				travelledDistance += (deltaDistance * (moveTime  / nodeTime));
				
				newPos = Vector3.Lerp(newPos, curTarget, moveTime / nodeTime);
				
				break;
			}
			else
			{
				newPos = curTarget;
				moveTime -= nodeTime;
				travelledDistance += deltaDistance;
			}

			if( pathEnum.MoveNext() )
			{
				curTarget = pathEnum.Current;
			}
			else
			{
				FinishPath();
				break;
			}
		}
		
		transform.position = newPos;
        return !isMoving;
	}
}
