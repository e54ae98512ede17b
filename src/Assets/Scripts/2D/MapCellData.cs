/*
 * A plain per-cell record with no behaviour of its own: how much metal and silica the cell holds
 * and how much is reserved, what sits on it (debris, a deuterium well, a placed object and its
 * icon), and whether it can be crossed and has been explored. A new cell starts passable and
 * unexplored.
 */
using UnityEngine;

/// <summary>
/// What the map knows about one of its cells.
/// </summary>
public class MapCellData
{
    // RESOURCES ===============================================================================================
    public int metalCount;
    public int silicaCount;
    public int reservedMetal;
    public int reservedSilica;
    public bool isBeingMined;

    // CONTENTS ================================================================================================
    public bool hasDebris;
    public int debrisPrefabIndex;
    public bool hasDeuteriumWell;
    public string prefabName = string.Empty;
    public GameObject containedObject;
    public GameObject icon;

    // STATES ==================================================================================================
    public MapCellPathState pathState = MapCellPathState.PASSABLE;
    public MapCellVisibilityState visibilityState = MapCellVisibilityState.NOT_EXPLORED;
}
