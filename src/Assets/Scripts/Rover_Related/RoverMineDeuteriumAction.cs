/*
 * Draws deuterium from the well on the target cell. The rover drives there, takes units through
 * Mine until the well or the cargo is empty, then drives home and deposits. Unlike vein mining, it
 * never moves on to another well.
 */
using UnityEngine;

/// <summary>
/// Drives to a deuterium well, draws deuterium into the cargo and brings it home.
/// </summary>
public class RoverMineDeuteriumAction : RoverAction
{

    public RoverMineDeuteriumAction(int _roverIndex, Vector2 _cell) : base(_roverIndex, _cell)
    {
    }

    private DeuteriumWellController GetWell()
    {
        GameObject wellObject = mapController.GetObjectAtCell((int)cell.x, (int)cell.y);
        return wellObject == null ? null : wellObject.GetComponent<DeuteriumWellController>();
    }

    protected override bool Step(ref float _deltaTime, bool _offline)
    {
        if (stage == 0 && Drive(ref _deltaTime, _offline, GetCellPosition(cell), cell, false))
        {
            stage = 1;
        }
        else if (stage == 1)
        {
            DeuteriumWellController well = GetWell();
            // With no well on the cell nothing is available, so the stage ends at once and the
            // rover heads home.
            int available = well == null ? 0 : well.GetDeuteriumCount();
            int units = Mine(ref _deltaTime, available);

            if (units > 0)
            {
                // The well is not null here, since units can only be above zero when available
                // was.
                well.TakeDeuterium(units);
                rover.ModCargo(0, 0, units);
                rover.SetProgress(rover.GetCargoFillPercent());
            }

            if (available - units <= 0 || rover.GetRemainingCargoCapacity() <= 0)
            {
                rover.HideProgressBar();
                stage = 2;
            }
        }
        else if (stage == 2 && DriveHome(ref _deltaTime, _offline))
        {
            rover.DepositCargo();
            return true;
        }
        return false;
    }

    public override float GetRemainingTime()
    {
        return GetTripTime(cell, rover.GetRemainingCargoCapacity() / GetMineRate());
    }
}
