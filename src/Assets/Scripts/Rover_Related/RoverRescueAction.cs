/*
 * Drives to a crashed rover's cell, works for the rescue duration, rescues that rover if it is
 * still there, then drives home.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// Drives to a crashed rover, rescues it over crash_rescueDuration and comes home.
/// </summary>
public class RoverRescueAction : RoverAction
{
    private int crashedRoverIndex;
    private float duration;

    public RoverRescueAction(int _roverIndex, Vector2 _cell, int _crashedRoverIndex) : base(_roverIndex, _cell)
    {
        crashedRoverIndex = _crashedRoverIndex;
        // Read from the game parameters each time the action is built; Save does not write it.
        duration = GameObject.FindObjectOfType<ParametersManager>().GetParameters().crash_rescueDuration;
    }

    protected override bool Step(ref float _deltaTime, bool _offline)
    {
        if (stage == 0 && Drive(ref _deltaTime, _offline, GetCellPosition(cell), cell, false))
        {
            stage = 1;
        }
        else if (stage == 1 && Work(ref _deltaTime, duration))
        {
            RoverController crashed = GameObject.FindObjectOfType<RoverManager>().GetRoverWithID(crashedRoverIndex);
            // The rescue happens only if the crashed rover still exists, is not this rover and
            // still has a POIController. Otherwise the work ends without a rescue, and the rover
            // drives home either way.
            if (crashed != null && crashed != rover && crashed.GetComponent<POIController>() != null)
            {
                crashed.Rescue();
            }
            stage = 2;
        }
        else if (stage == 2)
        {
            return DriveHome(ref _deltaTime, _offline);
        }
        return false;
    }

    public override float GetRemainingTime()
    {
        return GetTripTime(cell, duration - elapsed);
    }

    public override void Save(BinaryWriter _writer)
    {
        base.Save(_writer);
        _writer.Write(crashedRoverIndex);
    }

    public override void Load(BinaryReader _reader)
    {
        base.Load(_reader);
        crashedRoverIndex = _reader.ReadInt32();
    }
}
