/*
 * Clears one debris cell in three stages. The rover drives there with debris clearing on, runs
 * Work for the scaled duration, then drives home. Save appends the duration after the base fields.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// Drives to a debris cell, clears it over the POI's duration (shortened by the crew) and comes home.
/// </summary>
public class RoverClearDebrisAction : RoverAction
{
    private float duration;

    public RoverClearDebrisAction(int _roverIndex, Vector2 _cell, float _duration) : base(_roverIndex, _cell)
    {
        duration = _duration;
    }

    private float GetWorkTime()
    {
        // A bonus above 1 shortens the job: 30 seconds with a 1.5 bonus takes 20.
        return duration / rover.GetCurrentSpecialistBonus();
    }

    protected override bool Step(ref float _deltaTime, bool _offline)
    {
        if (stage == 0 && Drive(ref _deltaTime, _offline, GetCellPosition(cell), cell, true))
        {
            stage = 1;
        }
        else if (stage == 1 && Work(ref _deltaTime, GetWorkTime()))
        {
            // Both the map object and the debris flag are cleared before the rover turns home.
            mapController.RemoveObjectAtCell((int)cell.x, (int)cell.y, 1, 1);
            mapController.SetHasDebrisAtCell((int)cell.x, (int)cell.y, false);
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
        return GetTripTime(cell, GetWorkTime() - elapsed);
    }

    public override void Save(BinaryWriter _writer)
    {
        base.Save(_writer);
        _writer.Write(duration);
    }

    public override void Load(BinaryReader _reader)
    {
        base.Load(_reader);
        duration = _reader.ReadSingle();
    }
}
