/*
 * Holds waypoint nodes linked to up to four neighbours, plus a list of obstacle cells, and walks
 * that graph to build a route between two world positions. CalculateWaypoints snaps both positions
 * to their nearest nodes with GetClosestNodeIndex, then steps greedily toward the end node,
 * preferring to keep its current direction. AddObstacle and RemoveObstacle edit the obstacle list,
 * with RemoveObstacle calling ClearPathStates before the removal and CalculatePaths after it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PathfindingGraphNode
{
	public Vector3 worldPosition;
	public Vector2 cellCoords;
	/// <summary>
	/// Four slots, one per direction; a null slot means no neighbour that way, and DebugDraw and
	/// CalculateWaypoints skip nulls.
	/// </summary>
	public PathfindingGraphNode[] neighbours;
	public bool isDeleted;
	
	public PathfindingGraphNode()
	{
		neighbours = new PathfindingGraphNode[4];
	}
}

public class PathfindingPath
{
	public Vector3[] waypoints;
    /// <summary>
    /// True when the route's last node lies on an EXIT cell; only then is the exact end position
    /// appended.
    /// </summary>
    public bool hasExit;
}

public class PathfindingObstacle
{
    public int x, z;
    public MapCellPathState pathState;
    public bool isGarage;
    public bool isDebris;
}

public class PathfindingGraph
{
    List<PathfindingObstacle> obstaclePoints = null;
    
	List<PathfindingGraphNode> nodes = null;

    MapController mapController;

    public PathfindingGraph( MapController _controller )
    {
        nodes = new List<PathfindingGraphNode>();
        obstaclePoints = new List<PathfindingObstacle>();

        mapController = _controller;
    }

	public void AddObstacle( int _x, int _z, MapCellPathState _myState = MapCellPathState.IMPASSABLE, bool _isGarage = false )
	{
        PathfindingObstacle o = new PathfindingObstacle();
        o.x = _x;
        o.z = _z;
        o.pathState = _myState;
        o.isGarage = _isGarage;

        obstaclePoints.Add(o);
    }

    public void ClearPathStates()
    {
        for (int i = 0; i < obstaclePoints.Count; i++)
        {
            PathfindingObstacle o = obstaclePoints[i];

            for (int x = o.x - 2; x <= o.x + 2; x++)
            {
                for (int z = o.z - 2; z <= o.z + 2; z++)
                {
                }
            }
        }
    }

	public void CalculatePaths()
	{
    }

    public void RemoveObstacle( int _x, int _z )
    {
        ClearPathStates();

        // AddObstacle does not reject duplicates, so only the first obstacle at (_x, _z) is
        // removed.
        for ( int i = 0; i < obstaclePoints.Count; i++ )
        {
            if ( obstaclePoints[i].x == _x && obstaclePoints[i].z == _z )
            {
                obstaclePoints.RemoveAt(i);
                break;  // we know there's only ever one obstacle in a location, 
                        // this is mostly an optimization thing than a defensive thing
            }
        }

        CalculatePaths();
    }
    
    /// <summary>
    /// Linear scan by world distance; ties keep the earlier node, and an empty node list returns
    /// -1, which GetNode cannot index.
    /// </summary>
    public int GetClosestNodeIndex( Vector3 _pos )
	{
		int closest = -1;
		float closestDist = 0.0f;
		for( int i = 0; i < nodes.Count; i++ )
		{
			float dist = (_pos - nodes[i].worldPosition).magnitude; 
			if( dist < closestDist || closest == -1 )
			{
				closest = i;
				closestDist = dist;
			}	
		}
		
		return closest;
	}
	
	public PathfindingGraphNode GetNode( int _index )
	{
		return nodes[_index];
	}
	
	public void DebugDraw()
	{
		for( int i = 0; i < nodes.Count; i++ )
		{
			// A green X 4 units across marks each node, with a blue line drawn to each neighbour's
			// position.
			Debug.DrawLine(nodes[i].worldPosition + new Vector3(-2, 0, -2), nodes[i].worldPosition + new Vector3(2, 0, 2), Color.green);
			Debug.DrawLine(nodes[i].worldPosition + new Vector3(-2, 0, 2), nodes[i].worldPosition + new Vector3(2, 0, -2), Color.green);
			
			for( int j = 0; j < nodes[i].neighbours.Length; j++ )
			{
				if( nodes[i].neighbours[j] != null )
				{
					Debug.DrawLine(nodes[i].worldPosition, nodes[i].worldPosition + (nodes[i].neighbours[j].worldPosition - nodes[i].worldPosition), Color.blue);
				}
			}
		}
	}

	/// <summary>
	/// Greedy walk, not a shortest-path search: it may stop short of the end node at a dead end or
	/// on a repeated position, and the result then ends wherever the walk stopped. An empty node
	/// list makes GetNode throw.
	/// </summary>
	public PathfindingPath CalculateWaypoints( Vector3 _startPos, Vector3 _endPos )
	{
		PathfindingPath path = new PathfindingPath();
		List<Vector3> waypoints = new List<Vector3>();

        List<PathfindingGraphNode> usedNodes = new List<PathfindingGraphNode>();

		PathfindingGraphNode startNode = GetNode(GetClosestNodeIndex (_startPos));
		PathfindingGraphNode endNode = GetNode(GetClosestNodeIndex(_endPos));

        usedNodes.Add(startNode);

        PathfindingGraphNode currentNode = startNode;
		waypoints.Add(currentNode.worldPosition);
		
		int lastDir = 0;
		// A negative lastDist forces the full neighbour scan on the first step.
		float lastDist = -1.0f;

        while ( currentNode != endNode )
		{
			float distanceToEnd = -1.0f;
			int closest = -1; 
			
			//
			// if we're going the way we've been going, keep going
			// otherwise, find a new node
			if( lastDist >= 0.0f && currentNode.neighbours[lastDir] != null )
			{
				// The previous direction is kept only if that neighbour is strictly closer to the
				// end than the last chosen one; this shortcut does not consult usedNodes.
				float dist = (endNode.worldPosition - currentNode.neighbours[lastDir].worldPosition).magnitude;
				
				if( dist < lastDist )
				{
					distanceToEnd = dist;
					closest = lastDir;
				}
			}
			if( closest == -1 )
			{
				for( int i = 0; i < currentNode.neighbours.Length; i++ )
				{
                    // dont include nodes we've already included
                    if ( currentNode.neighbours[i] != null && 
                        !usedNodes.Contains( currentNode.neighbours[ i ] ) )
					{
						// early out if we find the end point
						if( currentNode.neighbours[i] == endNode )
						{
							closest = i;
							break;
						}
						
						// otherwise, check our options, and make the best one the active one
						float dist = (endNode.worldPosition - currentNode.neighbours[i].worldPosition).magnitude;
						
						// Among unused neighbours the one nearest the end wins, with ties going to
						// the lower direction index.
						if( dist < distanceToEnd || closest == -1 )
						{
							distanceToEnd = dist;
							closest = i;
						}	
					}
				}
            }
            lastDir = closest;
			// we've got a neighbour we can move to
			lastDist = distanceToEnd;
			
			if( closest == -1 )
				break;

			currentNode = currentNode.neighbours[closest];
			
			// A revisited position ends the walk, so the direction shortcut cannot make it loop.
			if( waypoints.Contains(currentNode.worldPosition) ) 
                break;

            usedNodes.Add(currentNode);

            waypoints.Add(currentNode.worldPosition);
        }

        path.hasExit = mapController.GetPathStateAtCell((int)currentNode.cellCoords.x, (int)currentNode.cellCoords.y) == MapCellPathState.EXIT;

        if (currentNode.worldPosition != _endPos && path.hasExit)
            waypoints.Add(_endPos);

        path.waypoints = waypoints.ToArray();
		
		return path;
	}

    private void CalculateNeighbours()
	{
    }
}
