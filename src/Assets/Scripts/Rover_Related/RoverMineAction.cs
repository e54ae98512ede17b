/*
 * Mines a vein cell by cell. Stage 0 drives to a cell and marks it as being mined, stage 1 takes
 * metal and silica through Mine, and stage 2 drives home and deposits the cargo. When a cell runs
 * dry and the cargo still has room, the nearest unmined cell of the same vein becomes the target
 * and the stages start over.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Drives to a vein, mines metal and silica into the cargo, following the vein while there is room,
/// then brings the load home.
/// </summary>
public class RoverMineAction : RoverAction
{

    public RoverMineAction(int _roverIndex, Vector2 _cell) : base(_roverIndex, _cell)
    {
    }

    protected override bool Step(ref float _deltaTime, bool _offline)
    {
        int x = (int)cell.x;
        int z = (int)cell.y;

        if (stage == 0 && Drive(ref _deltaTime, _offline, GetCellPosition(cell), cell, false))
        {
            // GetNextVeinCell skips marked cells. The mark is cleared when the cell is left or the
            // action is cancelled during stage 1.
            mapController.SetIsBeingMined(x, z, true);
            stage = 1;
        }
        else if (stage == 1)
        {
            int metal = mapController.GetMetalAtCell(x, z);
            int silica = mapController.GetSilicaAtCell(x, z);
            int units = Mine(ref _deltaTime, metal + silica);
            // Metal is taken first. For example, metal 3, silica 4 and 5 units mined take 3 metal
            // and 2 silica.
            int metalTaken = Mathf.Min(units, metal);
            int silicaTaken = units - metalTaken;

            mapController.SetMetalAtCell(x, z, metal - metalTaken);
            mapController.SetSilicaAtCell(x, z, silica - silicaTaken);
            rover.ModCargo(metalTaken, silicaTaken);
            rover.SetProgress(rover.GetCargoFillPercent());

            // metal + silica - units is what the cell still holds after this step.
            if (metal + silica - units <= 0 || rover.GetRemainingCargoCapacity() <= 0)
            {
                mapController.SetIsBeingMined(x, z, false);
                mapController.UpdateResourceMap(x, z, 1, 1);
                rover.HideProgressBar();

                Vector2 next = GetNextVeinCell();
                // GetNextVeinCell returns the current cell when no other cell qualifies, so that
                // case heads home as well.
                if (rover.GetRemainingCargoCapacity() > 0 && next != cell)
                {
                    cell = next;
                    stage = 0;
                }
                else
                {
                    stage = 2;
                }
            }
        }
        else if (stage == 2 && DriveHome(ref _deltaTime, _offline))
        {
            rover.DepositCargo();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Picks the closest vein cell, measured in cell coordinates, that is not the current one,
    /// still holds metal or silica and is not being mined.
    /// </summary>
    private Vector2 GetNextVeinCell()
    {
        List<Vector2> vein = new List<Vector2>();
        mapController.GetVein(cell, ref vein);

        Vector2 best = cell;
        float bestDistance = -1;
        for (int i = 0; i < vein.Count; ++i)
        {
            int x = (int)vein[i].x;
            int z = (int)vein[i].y;
            float distance = (vein[i] - cell).magnitude;

            if (vein[i] != cell && mapController.GetMetalAtCell(x, z) + mapController.GetSilicaAtCell(x, z) > 0 &&
                !mapController.IsBeingMined(x, z) && (bestDistance < 0 || distance < bestDistance))
            {
                best = vein[i];
                bestDistance = distance;
            }
        }
        return best;
    }

    public override void Cancel()
    {
        base.Cancel();
        // Only stage 1 holds the mark; a stage 0 target has not been marked yet.
        if (stage == 1)
        {
            mapController.SetIsBeingMined((int)cell.x, (int)cell.y, false);
        }
    }

    public override float GetRemainingTime()
    {
        // The work time assumes the whole free cargo is filled at the current rate.
        return GetTripTime(cell, rover.GetRemainingCargoCapacity() / GetMineRate());
    }

    public override void Load(BinaryReader _reader)
    {
        base.Load(_reader);
        // Puts back the being-mined mark for a cell that was mid-mining when saved.
        if (stage == 1)
        {
            mapController.SetIsBeingMined((int)cell.x, (int)cell.y, true);
        }
    }
}
