/*
 * Drives home with DriveHome and deposits whatever cargo the rover carries. The remaining time is
 * the drive home alone.
 */
using UnityEngine;

/// <summary>
/// Brings the rover home and unloads its cargo.
/// </summary>
public class RoverRecallAction : RoverAction
{
    public RoverRecallAction(int _roverIndex) : base(_roverIndex)
    {
    }

    protected override bool Step(ref float _deltaTime, bool _offline)
    {
        if (DriveHome(ref _deltaTime, _offline))
        {
            rover.DepositCargo();
            return true;
        }
        return false;
    }

    public override float GetRemainingTime()
    {
        return GetDriveTime(GetHomePosition());
    }
}
