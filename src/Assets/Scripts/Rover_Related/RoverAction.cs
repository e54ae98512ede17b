/*
 * Base for a rover's queued jobs. Each subclass runs Step as a small stage machine built from the
 * shared helpers Drive, Work, Mine and DriveHome. Execute runs one live frame, while
 * ResolvePassedTime spends a span of passed time offline by calling Step repeatedly. Every helper
 * subtracts the seconds it used from the ref time, so a stage that ends early leaves the rest for
 * the next stage. Save writes stage, elapsed and cell first, subclasses append their own fields,
 * and Load reads them back in that order.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// One queued job of a rover, run by its ActionAgent until it reports done.
/// Work goes in stages; a stage that drives is restarted from the rover's position after a load.
/// </summary>
public abstract class RoverAction
{
    protected int roverIndex;
    protected int stage;
    /// <summary>
    /// Shared progress counter. Work counts seconds of work done in it; Mine counts fractional
    /// units mined but not yet handed out.
    /// </summary>
    protected float elapsed;
    protected Vector2 cell;

    protected RoverController rover;
    protected PathFollower pathFollower;
    protected MapController mapController;

    /// <summary>
    /// Set once Drive has given the PathFollower its destination. It is not saved, so after a load
    /// the first Drive call sets the route again from where the rover stands.
    /// </summary>
    private bool isDriving;

    public RoverAction(int _roverIndex, Vector2 _cell = default(Vector2))
    {
        roverIndex = _roverIndex;
        cell = _cell;
        rover = GameObject.FindObjectOfType<RoverManager>().GetRoverWithID(_roverIndex);
        pathFollower = rover.GetComponent<PathFollower>();
        mapController = GameObject.FindObjectOfType<MapController>();
    }

    /// <summary>
    /// Runs the action for the time given, taking from it what was used. Returns true once done.
    /// Online, driving is left to the PathFollower's own update.
    /// </summary>
    protected abstract bool Step(ref float _deltaTime, bool _offline);

    public bool Execute(float _deltaTime)
    {
        return Step(ref _deltaTime, false);
    }

    public bool ResolvePassedTime(ref float _deltaTime)
    {
        // Steps repeat until under a millisecond is left. The check below ends the loop when a
        // Step neither spent time nor changed stage, which would otherwise repeat forever.
        while (_deltaTime > 0.001f)
        {
            float before = _deltaTime;
            int stageBefore = stage;
            if (Step(ref _deltaTime, true))
            {
                return true;
            }
            if (_deltaTime >= before && stage == stageBefore)
            {
                break;
            }
        }
        return false;
    }

    public abstract float GetRemainingTime();

    public virtual void Cancel()
    {
        rover.HideProgressBar();
    }

    public virtual void Save(BinaryWriter _writer)
    {
        _writer.Write(stage);
        _writer.Write(elapsed);
        _writer.Write(cell.x);
        _writer.Write(cell.y);
    }

    public virtual void Load(BinaryReader _reader)
    {
        stage = _reader.ReadInt32();
        elapsed = _reader.ReadSingle();
        cell = new Vector2(_reader.ReadSingle(), _reader.ReadSingle());
    }

    /// <summary>
    /// Drives to the cell; true once there. A trapped rover waits until the map opens a path.
    /// </summary>
    protected bool Drive(ref float _deltaTime, bool _offline, Vector3 _pos, Vector2 _cell, bool _clearingDebris, int _width = 1, int _length = 1)
    {
        if (!isDriving)
        {
            pathFollower.SetDestination(_pos, _cell, _width, _length, _clearingDebris);
            isDriving = true;
        }

        if (_offline && pathFollower.IsMoving())
        {
            pathFollower.ResolvePassedTime(ref _deltaTime);
        }

        bool atCell = mapController.GetCellFromWorldPos(rover.transform.position) == _cell;
        // Arrival means the follower has stopped and either is not trapped or already stands on
        // the target cell. A stopped, trapped rover elsewhere keeps waiting.
        if (!pathFollower.IsMoving() && (!pathFollower.IsTrapped() || atCell))
        {
            isDriving = false;
            return true;
        }

        // Online the frame's time belongs to the PathFollower's own update, and a trapped rover
        // cannot use it, so all of it is taken; offline this also ends the loop.
        if (!_offline || pathFollower.IsTrapped())
        {
            _deltaTime = 0;
        }
        return false;
    }

    protected bool Work(ref float _deltaTime, float _duration)
    {
        // Takes only what is left of the duration. For example, duration 10, elapsed 7 and
        // _deltaTime 5 use 3 seconds, finish the work and leave 2 seconds for the next stage.
        float used = Mathf.Min(_deltaTime, Mathf.Max(_duration - elapsed, 0f));
        elapsed += used;
        _deltaTime -= used;

        if (elapsed >= _duration)
        {
            elapsed = 0;
            rover.HideProgressBar();
            return true;
        }

        rover.SetProgress(elapsed / _duration);
        return false;
    }

    protected int Mine(ref float _deltaTime, int _available)
    {
        int need = Mathf.Min(_available, rover.GetRemainingCargoCapacity());
        if (need <= 0)
        {
            return 0;
        }

        float rate = GetMineRate();
        // Example: with rate 2, need 5, elapsed 0.5 and _deltaTime 1, this uses min(1, 4.5 / 2) =
        // 1 second and raises elapsed to 2.5. Two units are returned and 0.5 carries over.
        float used = Mathf.Min(_deltaTime, Mathf.Max(need - elapsed, 0f) / rate);
        elapsed += used * rate;
        _deltaTime -= used;

        // The epsilon stops a total just under a whole number, such as 2.99999, from losing a
        // unit.
        int units = Mathf.Min(Mathf.FloorToInt(elapsed + 0.0001f), need);
        elapsed = Mathf.Max(elapsed - units, 0f);
        return units;
    }

    protected float GetMineRate()
    {
        // Floored at 0.01 so the divisions in Mine and in the time estimates never divide by zero.
        return Mathf.Max(rover.data.baseMineSpeed * rover.data.mineSpeedValues[rover.GetCurrentLevel()] * rover.GetCurrentSpecialistBonus(), 0.01f);
    }

    protected Vector3 GetHomePosition()
    {
        RoverGarageController garage = rover.garageController == null ? null : rover.garageController.GetComponent<RoverGarageController>();
        return garage == null ? rover.transform.position : garage.transform.position + garage.offset;
    }

    protected bool DriveHome(ref float _deltaTime, bool _offline)
    {
        Vector3 home = GetHomePosition();
        return Drive(ref _deltaTime, _offline, home, mapController.GetCellFromWorldPos(home), false);
    }

    protected float GetDriveTime(Vector3 _pos)
    {
        if (isDriving)
        {
            return pathFollower.GetRemainingTime();
        }
        return (_pos - rover.transform.position).magnitude / Mathf.Max(rover.GetSpeed(), 0.01f);
    }

    protected float GetTripTime(Vector2 _cell, float _workLeft)
    {
        // The return leg is a straight line from the job cell to home. Stage 0 adds the drive out,
        // the work and the return; stage 1 adds the work and the return; any later stage counts
        // only the drive home.
        float homeTime = (GetHomePosition() - GetCellPosition(_cell)).magnitude / Mathf.Max(rover.GetSpeed(), 0.01f);
        if (stage == 0)
        {
            return GetDriveTime(GetCellPosition(_cell)) + _workLeft + homeTime;
        }
        return stage == 1 ? _workLeft + homeTime : GetDriveTime(GetHomePosition());
    }

    protected Vector3 GetCellPosition(Vector2 _cell)
    {
        return mapController.GetWorldPosFromCell((int)_cell.x, (int)_cell.y, 1, 1);
    }
}
