/*
 * Keeps a width-by-length grid of per-cell data (exploration, metal and silica amounts,
 * reservations, debris, deuterium wells, path state and the occupying object) and converts between
 * cell indices, world positions and screen positions. The grid is built either by
 * InitializeValues, which rolls random debris and wells and reveals a starting area, or by Load,
 * which reads back what Save wrote. Both then take per-cell metal and silica from the selected
 * resource texture and repaint the fog texture. Exploring cells spawns their hidden debris or well
 * and refreshes the fog texture, which shows only the remaining resources of explored cells.
 * Objects placed through SpawnPrefabAtCell are recorded on their root cell, and OnObjectSpawned
 * and OnObjectRemoved update footprint path states and call the registered path-changed handlers.
 * Placement checks, resource searches and vein flood fills all read the same cell array, so it
 * must exist before any of them is called.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Parameterless callback that OnObjectSpawned and OnObjectRemoved call, in registration order,
/// after they have rewritten the path states of a footprint.
/// </summary>
public delegate void OnPathChanged();

//Manages the grid surface that can be used as the building area for the player. This class handles
//raising the alpha control of the highlight texture, as well as handling which cells of the texture
//actually have visibility.
public class MapController : MonoBehaviour, IDataHandler
{
    /// <summary>
    /// Grid cells are indexed as cellStates[x, z], so this is the first array dimension and the
    /// upper bound for every x index.
    /// </summary>
    [Tooltip("Number of cells along the local x-axis.")]
    public int widthInCells;

    /// <summary>
    /// Second array dimension, and the upper bound for every z index. InitializeValues raises a
    /// zero value to 1, but Load overwrites both counts with the saved ones.
    /// </summary>
    [Tooltip("Number of cells along the local z-axis.")]
    public int lengthInCells;

    /// <summary>
    /// Its scale, texture tiling and position are reset by ResetGridDisplay, and its y position is
    /// reused when ResizeGridDisplay places another grid.
    /// </summary>
    public Renderer gridDisplayRenderer;

    //Variables that define how many cells in the grid contain debris, and what the range of amounts in
    //those cells are.
    public float chanceOfDebris;    //0.0f = no cells spawn debris, 1.0f = every cell spawns debris
    /// <summary>
    /// Rolled only when the saved current base index is 1. A well is spawned only in a cell that
    /// has no debris, and never in the starting visible area.
    /// </summary>
    public float chanceOfDeuteriumWell; //0.0f = won't spawn, 1.0f = always spawns (in debris free cell)
    /// <summary>
    /// A debris cell stores a random index into this array. The prefab's name is later matched in
    /// SpawnPrefabAtCell to decide whether to instantiate debris locally.
    /// </summary>
    public GameObject[] debrisPrefabs;
    /// <summary>
    /// Scale for the red channel of the resource texture: a pixel's metal is floor(r * maxMetal).
    /// It is also the threshold below which a cell's parsed metal is dropped to zero.
    /// </summary>
    public int maxMetal;
    /// <summary>
    /// Scale for the blue channel of the resource texture, used in the same way as maxMetal but for
    /// silica.
    /// </summary>
    public int maxSilica;

    public int maxDeuterium;

    /// <summary>
    /// Compared by name in SpawnPrefabAtCell and RemoveObjectAtCell to keep the well count and the
    /// well location list up to date.
    /// </summary>
    public GameObject deuteriumWellPOI;

    //Variables to cache the grid scale, and sizes of individual cells in world units.
    Vector2 cellDimension;

    /// <summary>
    /// One entry per cell, read and written everywhere in this class. It is null until
    /// InitializeValues or Load runs, and both of them replace it completely.
    /// </summary>
    MapCellData[,] cellStates;  //width x length

    BuildingManager buildingManager;

    public Texture2D splatmap;
    /// <summary>
    /// Overwritten with resourceMapSources[currentBase] in InitializeValues and Load. Its width
    /// divided by widthInCells gives the texel size of one cell.
    /// </summary>
    public Texture2D resourceMap;
    public Texture2D[] resourceMapSources;
    public Texture2D[] terrainTextures;
    /// <summary>
    /// Resized to the resource texture's size so that a pixel index means the same texel in both
    /// textures. UpdateResourceMap writes the tinted result into it.
    /// </summary>
    public Texture2D fogMap;
    public Material terrainMat;
    public Material topoTerrainMat;
    public ObjectFadeController heatmapFader;
    public ObjectFadeController gridFader;
    public TextAsset[] resourceVeinAssets;
    public Color metalColour;
    public Color silicaColour;
    public Color deuteriumColour;
    /// <summary>
    /// Divisor that converts world sizes into grid-display local scale. It also multiplies the
    /// transform scale when cell sizes are computed.
    /// </summary>
    public Vector2 startScale = Vector2.one;

    /// <summary>
    /// Turned off when topographic view is on and back on when it is off. enableInTopoView does the
    /// opposite.
    /// </summary>
    public GameObject[] disableInTopoView;
    public GameObject[] enableInTopoView;
    public GameObject scanIconDisplay;

    Renderer myRenderer;

    UIController uiController;

    /// <summary>
    /// Working copy of the resource texture, read once and then edited in place. Each
    /// UpdateResourceMap pass trims its red and blue channels to the cells' current counts, so
    /// mined amounts stay removed in later passes.
    /// </summary>
    Color[] resourceMapPixels;
    Color[] fogMapPixels;

    /// <summary>
    /// Created lazily here and in Start, because another component may register a handler before
    /// this one's Start has run.
    /// </summary>
    List<OnPathChanged> onPathChangedHandlers;
    /// <summary>
    /// Faders driven together by ShowGrids and HideGrids. InitializeValues empties this list.
    /// </summary>
    List<ObjectFadeController> gridFaders;

    /// <summary>
    /// Obstacles get Initialize once the grid exists, and their top or iso sprite is chosen by
    /// SetIconsActive.
    /// </summary>
    List<MapObstacle> obstacles;

    /// <summary>
    /// Raised when a well prefab is spawned and lowered when a cell whose prefab name is the well's
    /// is cleared. deuteriumWellLocations is kept alongside it.
    /// </summary>
    int deuteriumWellCount;
    List<Vector3> deuteriumWellLocations;

    /// <summary>
    /// Counted only for debris spawned in the starting visible area during InitializeValues.
    /// </summary>
    int numWithDebris;
    int numWithMetal;
    int numWithSilica;

    /// <summary>
    /// Mirrors the last value passed to SetIconsActive and is reported as topographic view by
    /// IsInTopoView.
    /// </summary>
    bool isDisplayingIcons;

    // Use this for initialization
    void Start()
    {
        // Both lists are created lazily so that handlers or faders added before Start are not
        // lost.
        if (onPathChangedHandlers == null)
        {
            onPathChangedHandlers = new List<OnPathChanged>();
        }

        buildingManager = FindObjectOfType<BuildingManager>();
        uiController = FindObjectOfType<UIController>();

        if (gridFaders == null)
        {
            gridFaders = new List<ObjectFadeController>();
        }
    }

    /// <summary>
    /// The same handler can be added twice, and it will then be called twice for each path change.
    /// </summary>
    public void AddOnPathChangedHandler(OnPathChanged _handler)
    {
        if (onPathChangedHandlers == null)
        {
            onPathChangedHandlers = new List<OnPathChanged>();
        }

        onPathChangedHandlers.Add(_handler);
    }

    public void RemoveOnPathChangedHandler(OnPathChanged _handler)
    {
        if (onPathChangedHandlers != null)
            onPathChangedHandlers.Remove(_handler);
    }

    public void AddGridFader(ObjectFadeController _fade)
    {
        if (gridFaders == null)
        {
            gridFaders = new List<ObjectFadeController>();
        }

        gridFaders.Add(_fade);
    }

    /// <summary>
    /// Expects gridFaders to exist already, that is after Start or an earlier AddGridFader.
    /// </summary>
    public void RemoveGridFade(ObjectFadeController _fade)
    {
        gridFaders.Remove(_fade);
    }

    /// <summary>
    /// Works out each cell's metal and silica by summing the block of resource texels behind it.
    /// Example: with a 256-pixel texture and 128 cells, innerSize is 2, so each cell covers a 2x2
    /// texel block.
    /// </summary>
    void ParseResourceMap(bool _keepExplored = false)
    {
        //Same as fog texture because the 1-1 relationship of 1 cell to 1 pixel
        //is going to stick around for the foreseeable future.
        Color[] pixels = new Color[0];

        //Number of map pixels contained within one grid cell.
        int innerSize = resourceMap.width / widthInCells;

        for (int i = 0; i < widthInCells; i++)
        {
            for (int j = 0; j < lengthInCells; j++)
            {
                // Load passes true so that deep-explored cells keep the counts read from the save
                // instead of getting fresh values from the texture.
                if (_keepExplored && cellStates[i, j].visibilityState == MapCellVisibilityState.DEEP_EXPLORED) continue;
                //Grab the pixels associated with this particular cell
                int startX = (widthInCells - i - 1) * innerSize;

                // The texel block is taken from the opposite end on both axes, so cell (0,0) reads
                // the top-right block of the texture. UpdateResourceMap uses the same flip.
                int startY = (lengthInCells - j - 1) * innerSize;

                pixels = resourceMap.GetPixels(startX, startY, innerSize, innerSize);

                //Setting them 0 just to be safe.
                cellStates[i, j].metalCount = 0;
                cellStates[i, j].silicaCount = 0;

                //Parse the pixels, and mix up into values for this grid cell.
                for (int k = 0; k < pixels.Length; k++)
                {
                    // The sum of floor(channel * max) over every texel in the block. Example: four
                    // texels with r = 0.5 and maxMetal = 100 give 4 * 50 = 200 metal.
                    cellStates[i, j].metalCount += Mathf.FloorToInt(pixels[k].r * maxMetal);
                    cellStates[i, j].silicaCount += Mathf.FloorToInt(pixels[k].b * maxSilica);
                }

                //These if statements attempt to lower the chances of cells having
                //small amounts of resources left in them, likely mixed up from
                //values bled across the border.
                if (cellStates[i, j].metalCount <= maxMetal)
                {
                    // Any total up to one full texel's worth is discarded. Example: with maxMetal
                    // = 100, a cell totalling 200 is kept, while one totalling 60 becomes 0.
                    cellStates[i, j].metalCount = 0;
                }

                if (cellStates[i, j].silicaCount <= maxSilica)
                {
                    cellStates[i, j].silicaCount = 0;
                }
            }
        }
    }

    void ClearFogMap()
    {
        fogMapPixels = new Color[fogMap.GetPixels().Length];

        for (int i = 0; i < fogMapPixels.Length; i++)
        {
            fogMapPixels[i] = Color.black;
        }

        fogMap.SetPixels(fogMapPixels);
        fogMap.Apply();
    }

    /// <summary>
    /// For each deep-explored cell in the clipped area, takes away texel resources beyond the
    /// cell's current counts and paints the result into the fog texture. Unexplored cells keep
    /// whatever fog pixels they already had, which after ClearFogMap is black. The defaults cover
    /// 128x128 cells from the origin and are clipped to the grid.
    /// </summary>
    public void UpdateResourceMap(int _startX = 0, int _startZ = 0, int _width = 128, int _length = 128)
    {
        //Number of map pixels contained within one grid cell.
        int innerSize = resourceMap.width / widthInCells;

        // The resource pixels are read only on the first call. After that the edited copy is
        // reused, so fogMapPixels must already be valid whenever resourceMapPixels is not null.
        if (resourceMapPixels == null)
        {
            resourceMapPixels = resourceMap.GetPixels();
            fogMapPixels = fogMap.GetPixels();
        }

        // The range is clipped to the grid on both sides, so callers may pass areas that stick out
        // past any edge.
        for (int i = Mathf.Max(_startX, 0); i < Mathf.Min(_startX + _width, widthInCells); i++)
        {
            for (int j = Mathf.Max(_startZ, 0); j < Mathf.Min(_startZ + _length, lengthInCells); j++)
            {
                if (cellStates[i, j].visibilityState == MapCellVisibilityState.DEEP_EXPLORED)
                {
                    int totalMetalInCell = 0;
                    int totalSilicaInCell = 0;

                    //Starting X coordinate in the texture where this cell is represented.
                    int startX = (widthInCells - i - 1) * innerSize;

                    //Starting Y coordinate in the texture where this cell is represented.
                    int startY = (lengthInCells - j - 1) * innerSize;

                    // Texels are used up column by column (x outer, y inner), and that order
                    // decides which texels empty out first as a cell loses resources.
                    for (int x = startX; x < startX + innerSize; x++)
                    {
                        for (int y = startY; y < startY + innerSize; y++)
                        {
                            // Row-major index matching the flat array returned by
                            // Texture2D.GetPixels, which starts at the bottom-left texel.
                            int index = y * resourceMap.width + x;

                            Color bothPx = resourceMapPixels[index];

                            // Each texel's share is worked out in whole units, as in
                            // ParseResourceMap, so the running totals are compared to the cell
                            // counts in the same units.
                            int metalInPx = Mathf.FloorToInt(bothPx.r * maxMetal);
                            int silicaInPx = Mathf.FloorToInt(bothPx.b * maxSilica);

                            //Metal
                            if (totalMetalInCell >= cellStates[i, j].metalCount)
                                bothPx.r = 0;
                            //Too much
                            else if (totalMetalInCell + metalInPx >= cellStates[i, j].metalCount)
                            {
                                // Only the amount left in the cell's budget is written. Example:
                                // metalCount 150, maxMetal 100, texels worth 80 each: the first
                                // keeps 0.8, the second is cut to 70/100 = 0.7, and every later
                                // texel gets 0.
                                bothPx.r = (cellStates[i, j].metalCount - totalMetalInCell) / (float)maxMetal;
                                totalMetalInCell = cellStates[i, j].metalCount;
                            }
                            //Add amount
                            else
                            {
                                // The texel keeps its own amount, quantised to whole units, and
                                // that amount is added to the running total.
                                bothPx.r = metalInPx / (float)maxMetal;
                                totalMetalInCell += metalInPx;
                            }

                            //Silica
                            if (totalSilicaInCell >= cellStates[i, j].silicaCount)
                                bothPx.b = 0;
                            //Too much
                            else if (totalSilicaInCell + silicaInPx >= cellStates[i, j].silicaCount)
                            {
                                // The same budget trim as for metal, applied to the blue (silica)
                                // channel and silicaCount.
                                bothPx.b = (cellStates[i, j].silicaCount - totalSilicaInCell) / (float)maxSilica;
                                totalSilicaInCell = cellStates[i, j].silicaCount;
                            }
                            //Add amount
                            else
                            {
                                bothPx.b = silicaInPx / (float)maxSilica;
                                totalSilicaInCell += silicaInPx;
                            }

                            //Set the a value equal to the amount of
                            //total resources (M+S+D) found in this cell.
                            bothPx.a = Mathf.Min((bothPx.r + bothPx.b + bothPx.g), 1.0f);

                            // Alpha is kept apart because the colour mix below replaces the whole
                            // Color, alpha included, and it is put back afterwards.
                            float tmpAlpha = bothPx.a;

                            // The trimmed values are written back into the working copy, so later
                            // passes start from the reduced texels.
                            resourceMapPixels[index] = bothPx;

                            //Stupid colour blending time. Conditions: b = silica, g = deut, r = metal.
                            //Metal and something else = 3-way mix of resource colours.
                            if (bothPx.r > 0)
                            {
                                //Put it into non-ratios we can combine.
                                float rg = bothPx.g > 0 ? bothPx.r / bothPx.g : 0;
                                // rg and rb are metal-to-deuterium and metal-to-silica ratios, and
                                // each is 0 when the other channel is empty.
                                float rb = bothPx.b > 0 ? bothPx.r / bothPx.b : 0;

                                //Second time (yay) solving for n - 1. Where n is desired number of parts.
                                float nMinus1 = 1 + (rg == 0 ? 0 : 1 / rg) + (rb == 0 ? 0 : 1 / rb);

                                // 1/nMinus1 simplifies to r/(r+g+b), so the three weights are each
                                // channel's share of the total. Example: r = 0.6, b = 0.2, g = 0
                                // gives rb = 3, nMinus1 = 4/3, a metal weight of 0.75 and a silica
                                // weight of 0.25.
                                float weightMetal = 1 / nMinus1;
                                float weightDeut = rg > 0 ? weightMetal / rg : 0;
                                float weightSilica = rb > 0 ? weightMetal / rb : 0;

                                // Weighted mix of the resource colours. Its alpha comes from the
                                // colours' alphas and is replaced by tmpAlpha before the pixel is
                                // stored.
                                bothPx = metalColour * weightMetal + deuteriumColour * weightDeut + silicaColour * weightSilica;
                            }
                            //Silica or nothing = silica colour.
                            else if (bothPx.g == 0)
                            {
                                // Reached when both r and g are zero. A texel with no resources at
                                // all also gets the silica colour, but its alpha of 0 hides it.
                                bothPx = silicaColour;
                            }
                            //Deut or nothing = deut colour.
                            else if (bothPx.b == 0)
                            {
                                bothPx = deuteriumColour;
                            }
                            //Silica + deut.
                            else
                            {
                                //Non-ratio
                                float dns = bothPx.g / bothPx.b;
                                // With dns = g/b, deut works out to g/(g+b) and silica to b/(g+b).
                                // Example: g = 0.3 and b = 0.1 give weights of 0.75 and 0.25.
                                float deut = 1 / (1 + 1 / dns);
                                float silica = deut / dns;

                                bothPx = deuteriumColour * deut + silicaColour * silica;
                            }

                            bothPx.a = tmpAlpha;
                            // The fog texture has the same dimensions as the resource texture, so
                            // the same index is used for both.
                            fogMapPixels[index] = bothPx;
                        }
                    }
                }
            }
        }

        // The whole cached pixel array is uploaded, even when only part of it changed.
        fogMap.SetPixels(fogMapPixels);
        fogMap.Apply();
    }

    /// <summary>
    /// Rebuilds one saved building. It clears whatever is on the root cell, spawns the prefab by
    /// name, and can finish construction, replay a number of upgrades, and upgrade a rover garage
    /// right away.
    /// </summary>
    public void SpawnBuilding(int _cellX, int _cellZ, string _prefabName, bool _rushContruction = false, int _upgrades = 0, bool _rushRoverIfGarage = false, int _width = 1, int _length = 1)
    {
        //This method is just to rebuild a base from save.
        RemoveObjectAtCell(_cellX, _cellZ, _width, _length);

        // SpawnPrefabAtCell sends names that match neither debris nor the well to the
        // BuildingManager. The result must carry a BuildingController, otherwise GetComponent
        // returns null.
        BuildingController cont = SpawnPrefabAtCell(_cellX, _cellZ, _width, _length, _prefabName).GetComponent<BuildingController>();
        cont.ResizeGridDisplay();

        cont.cellXCoord = _cellX;
        cont.cellZCoord = _cellZ;

        if (_rushContruction)
        {
            cont.FinishConstruction(false, true);
        }

        // Each pass calls PerformUpgrade(true) once, so _upgrades = 3 applies three upgrades one
        // after another.
        for (int i = 0; i < _upgrades; i++)
        {
            //Time rush.
            cont.PerformUpgrade(true);
        }

        if (_rushRoverIfGarage)
        {
            RoverGarageController garage = cont.GetComponent<RoverGarageController>();

            if (garage != null)
            {
                garage.OnUpgrade();
            }
        }
    }

    //Returns number of newly explored cells.
    public int AttemptScan(Vector2 _cell, int _width, int _length)
    {
        // Counts only the cells that changed from NOT_EXPLORED in this call. Cells that were
        // already explored are not counted.
        int explored = 0;

        //Lower (in both directions) than this: do nothing. Same or higher: scan.
        int mustBehind = (_width - 2) / 2;

        // With mustBehind these give a square scan with its corners cut off. Example for a 20x20
        // scan: mustBehind is 9 and halfWidth is 10.
        int halfWidth = _width / 2;

        // _cell is the bottom-left corner of the scan area, not its centre.
        int startX = (int)_cell.x;
        int startZ = (int)_cell.y;

        for (int i = startX; i < startX + _width; i++)
        {
            for (int j = startZ; j < startZ + _length; j++)
            {
                // Scan cells that fall off the grid are skipped, but the mask keeps the unclamped
                // origin.
                if (i >= 0 && i < widthInCells && j >= 0 && j < lengthInCells)
                {
                    //Works from the bottom left to top right.
                    int x = i - startX;
                    int y = j - startZ;

                    // Each offset is folded towards the nearest edge. Example (20 wide): x = 3
                    // stays 3, and x = 16 becomes 19 - 16 = 3.
                    int applWidth = x >= halfWidth ? _width - 1 - x : x;
                    // Folds against halfWidth, not half the length, so a non-square area uses the
                    // width's midpoint on both axes.
                    int applHeight = y >= halfWidth ? _length - 1 - y : y;

                    // Keeps a cell when its folded distances add up to at least mustBehind.
                    // Example (20x20): corner (0,0) sums to 0 and is skipped, while (9,0) sums to
                    // 9 and is scanned.
                    if ((applWidth + applHeight) >= mustBehind)
                    {
                        if (cellStates[i, j].visibilityState == MapCellVisibilityState.NOT_EXPLORED)
                        {
                            // The fog update is held back here and done once for the whole area
                            // after the loop.
                            ExploreTile(i, j, false);
                            explored++;
                        }
                    }
                }
            }
        }

        // Refreshes the full rectangle, which UpdateResourceMap clips to the grid.
        UpdateResourceMap(startX, startZ, _width, _length);

        return explored;
    }

    /// <summary>
    /// Reveals a cell and spawns the debris or well it was given earlier. Debris takes priority, so
    /// a cell marked with both gets only the debris.
    /// </summary>
    public void ExploreTile(int _x, int _z, bool _updateFogMap = true)
    {
        // The state is set before spawning, even if the cell was already explored. A second call
        // on a debris cell rolls a new prefab and replaces the existing object.
        cellStates[_x, _z].visibilityState = MapCellVisibilityState.DEEP_EXPLORED;

        //Not called up top where this method is usually called
        //due to the expense of calling it over and over.
        if (cellStates[_x, _z].hasDebris)
        {
            // The prefab is chosen only now, and the index is stored so that Save can write it for
            // Load.
            cellStates[_x, _z].debrisPrefabIndex = Random.Range(0, debrisPrefabs.Length);
            OnObjectSpawned(_x, _z, 1, 1, SpawnPrefabAtCell(_x, _z, 1, 1, debrisPrefabs[cellStates[_x, _z].debrisPrefabIndex].name), MapCellPathState.IMPASSABLE);
        }
        else if (cellStates[_x, _z].hasDeuteriumWell)
        {
            OnObjectSpawned(_x, _z, 1, 1, SpawnPrefabAtCell(_x, _z, 1, 1, deuteriumWellPOI.name), MapCellPathState.IMPASSABLE);
        }

        // Pass false when many cells are explored in a row, and refresh the fog for the whole area
        // once at the end.
        if (_updateFogMap)
        {
            UpdateResourceMap(_x, _z, 1, 1);
        }
    }

    /// <summary>
    /// Raycasts the screen point onto the map-cell layer and turns the hit into cell indices. If
    /// nothing is hit, it returns Vector2.zero.
    /// </summary>
    public Vector2 GetCellFromScreenPos(Vector2 _screenPos)
    {
        Vector2 cell = Vector2.zero;

        RaycastHit hit;

        int mask = (1 << 8);    //8 = MapCell.

        //Cast a ray into the scene and take the first hit we find.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(_screenPos), out hit, Mathf.Infinity, mask))
        {
            // Example: 128 cells 1 unit wide, hit x = -0.5: shifted by 64 this is 63.5, which
            // floors to column 63. The grid is centred on the world origin.
            cell = new Vector2(hit.point.x, hit.point.z);
            cell += new Vector2((widthInCells / 2.0f) * cellDimension.x, (lengthInCells / 2.0f) * cellDimension.y);
            cell = new Vector2(Mathf.Floor((cell.x / cellDimension.x)), Mathf.Floor((cell.y / cellDimension.y)));
        }

        return cell;
    }

    /// <summary>
    /// Searches square rings of growing radius around the start cell and returns the first cell
    /// that has metal or silica and is passable and empty, or (-1,-1). Exploration and reservations
    /// are not checked.
    /// </summary>
    public Vector2 GetClosestMineableCell(Vector2 _startCell)
    {
        // The radius goes up to widthInCells - 1. Radius 0 is the start cell itself.
        for (int i = 0; i < widthInCells; i++)
        {
            int startX = (int)_startCell.x - i;
            int endX = (int)_startCell.x + i;

            int startY = (int)_startCell.y - i;
            int endY = (int)_startCell.y + i;

            // The whole square is walked, but only its border is tested. Within a ring, the first
            // match in x-then-z order is returned, which is not always the one nearest in
            // straight-line distance.
            for (int j = startX; j <= endX; j++)
            {
                for (int k = startY; k <= endY; k++)
                {
                    //Generate a ring to check out of range bugs.
                    if (j >= 0 && j < widthInCells && k >= 0 && k < lengthInCells)
                    {
                        //Only these cells can serve to grab values from.
                        if ((j == startX || j == endX || k == startY || k == endY) &&
                            (cellStates[j, k].metalCount > 0 || cellStates[j, k].silicaCount > 0))
                        {
                            if (cellStates[j, k].pathState != MapCellPathState.IMPASSABLE &&
                                cellStates[j, k].containedObject == null)
                            {
                                return new Vector2(j, k);
                            }
                        }
                    }
                }
            }
        }

        return new Vector2(-1, -1);
    }

    /// <summary>
    /// Same ring search as GetClosestMineableCell, but it also needs the cell to be deep-explored
    /// and to hold more of the requested type than is reserved. Other resource types never match.
    /// </summary>
    public Vector2 GetClosestCellWithResource(ResourceType _type, Vector2 _startCell)
    {
        int i = 0;

        int startX = (int)_startCell.x;
        int startY = (int)_startCell.y;

        while (i < widthInCells)
        {
            int stX = startX - i;
            int endX = startX + i;

            int stY = startY - i;
            int endY = startY + i;

            //NOTE: Only goes outwards from the _startCell.

            //Check the cell at index i + 1 on all edges for metal.
            for (int j = stX; j <= endX; j++)
            {
                for (int k = stY; k <= endY; k++)
                {
                    //Generate a ring to check out of range bugs.
                    if (j >= 0 && j < widthInCells && k >= 0 && k < lengthInCells)
                    {
                        //Only these cells can serve to grab values from.
                        if (j == stX || j == endX || k == stY || k == endY)
                        {
                            // Unreserved amount = count minus reserved. Example: 50 silica with 50
                            // reserved is skipped, while 50 with 30 reserved matches.
                            if (cellStates[j, k].visibilityState == MapCellVisibilityState.DEEP_EXPLORED &&
                                cellStates[j, k].pathState != MapCellPathState.IMPASSABLE &&
                                cellStates[j, k].containedObject == null &&
                                ((_type == ResourceType.METAL && cellStates[j, k].metalCount - cellStates[j, k].reservedMetal > 0 ||
                                _type == ResourceType.SILICA && cellStates[j, k].silicaCount - cellStates[j, k].reservedSilica > 0)))
                            {
                                return new Vector2(j, k);
                            }
                        }
                    }
                }
            }

            i++;
        }
        return new Vector2(-1, -1);
    }

    /// <summary>
    /// Returns the cells in the clamped 3x3 block around _cell that can be added to the vein:
    /// explored, passable, holding metal or silica, and not in the list yet.
    /// </summary>
    Vector2[] GetVeinNeighbours(Vector2 _cell, ref List<Vector2> _curList)
    {
        List<Vector2> nbours = new List<Vector2>();

        // Clamped to the grid on all sides. The centre cell is part of the block, but it is
        // usually in the list already.
        for (int i = (int)Mathf.Max((_cell.x - 1), 0); i <= (int)Mathf.Min((_cell.x + 1), widthInCells - 1); i++)
        {
            for (int j = (int)Mathf.Max((_cell.y - 1), 0); j <= (int)Mathf.Min((_cell.y + 1), lengthInCells - 1); j++)
            {
                int metalAm = GetMetalAtCell(i, j);
                int silicaAm = GetSilicaAtCell(i, j);

                // The Contains test on the list is linear, so each neighbour check costs time in
                // proportion to the vein's current size.
                if (cellStates[i, j].visibilityState != MapCellVisibilityState.NOT_EXPLORED &&
                    !_curList.Contains(new Vector2(i, j)) &&
                    cellStates[i, j].pathState != MapCellPathState.IMPASSABLE &&
                    (metalAm > 0 || silicaAm > 0))
                {
                    nbours.Add(new Vector2(i, j));
                }
            }
        }

        return nbours.ToArray();
    }

    public bool IsBeingMined(int _x, int _z)
    {
        return cellStates[_x, _z].isBeingMined;
    }

    public void SetIsBeingMined(int _x, int _z, bool _isBeingMined)
    {
        cellStates[_x, _z].isBeingMined = _isBeingMined;
    }

    /// <summary>
    /// Recursive 8-connected flood fill that adds every reachable resource cell to _currentVein.
    /// The start cell is added even if it has no resources.
    /// </summary>
    public void GetVein(Vector2 _cell, ref List<Vector2> _currentVein)
    {
        if (!_currentVein.Contains(_cell))
        {
            _currentVein.Add(_cell);
        }

        Vector2[] nBours = GetVeinNeighbours(_cell, ref _currentVein);

        if (nBours != null && nBours.Length > 0)
        {
            // All neighbours are added before any recursion, so a sibling found at this level is
            // not found again and added twice by a deeper call.
            for (int i = 0; i < nBours.Length; i++)
            {
                _currentVein.Add(nBours[i]);
            }

            // Recursion goes as deep as the longest chain of newly found cells, so a large vein
            // means deep recursion.
            for (int i = 0; i < nBours.Length; i++)
            {
                GetVein(nBours[i], ref _currentVein);
            }
        }
    }

    /// <summary>
    /// Sums metal and silica over the flood-filled vein. _deuterium is set to 0 and nothing else
    /// changes it.
    /// </summary>
    public void GetVeinResourceCounts(int _x, int _z, out int _metal, out int _silica, out int _deuterium)
    {
        List<Vector2> vein = new List<Vector2>();

        GetVein(new Vector2(_x, _z), ref vein);

        _metal = 0;
        _silica = 0;
        _deuterium = 0;

        //Clunky!
        for (int i = 0; i < vein.Count; i++)
        {
            _metal += cellStates[(int)vein[i].x, (int)vein[i].y].metalCount;
            _silica += cellStates[(int)vein[i].x, (int)vein[i].y].silicaCount;
        }
    }

    public bool IsInTopoView()
    {
        return isDisplayingIcons;
    }

    /// <summary>
    /// Switches between the topographic view (icons, heatmap, locked faders, topo material) and the
    /// normal view. The DefaultView UI state is shown in both cases.
    /// </summary>
    public void SetIconsActive(bool _areActive)
    {
        isDisplayingIcons = _areActive;

        for (int i = 0; i < disableInTopoView.Length; i++)
            disableInTopoView[i].SetActive(!_areActive);

        for (int i = 0; i < enableInTopoView.Length; i++)
            enableInTopoView[i].SetActive(_areActive);

        // Obstacles are switched along with the view. A null list, before any AddObstacle, is
        // skipped.
        if (obstacles != null)
        {
            for (int i = 0; i < obstacles.Count; i++)
            {
                if (_areActive)
                {
                    obstacles[i].ShowTopSprite();
                }
                else
                {
                    obstacles[i].ShowIsoSprite();
                }
            }
        }

        // uiController is found in Start, so this method needs Start to have run first.
        uiController.HideActiveState();
        uiController.ShowState("DefaultView");

        if (isDisplayingIcons)
        {
            gridFader.FadeIn();
            heatmapFader.FadeIn();

            // Locking comes after FadeIn here, and unlocking comes before FadeOut in the other
            // branch, so each fade call runs while the fader is unlocked.
            heatmapFader.SetIsLocked(true);
            gridFader.SetIsLocked(true);

            scanIconDisplay.SetActive(true);

            if (_areActive)
            {
                buildingManager.SetViewOfBuilding(false);
                myRenderer.material = topoTerrainMat;
            }
        }
        else
        {
            gridFader.SetIsLocked(false);
            heatmapFader.SetIsLocked(false);

            heatmapFader.FadeOut();
            gridFader.FadeOut();

            scanIconDisplay.SetActive(false);

            if (!_areActive)
            {
                buildingManager.SetViewOfBuilding(true);
                myRenderer.material = terrainMat;
            }
        }

        // For explored cells that have an icon, the icon is shown in topo view and the cell's
        // object is hidden, or the other way round. Unexplored cells are not touched.
        for (int x = 0; x < widthInCells; x++)
        {
            for (int z = 0; z < lengthInCells; z++)
            {
                if (cellStates[x, z].icon != null && cellStates[x, z].visibilityState != MapCellVisibilityState.NOT_EXPLORED)
                {
                    cellStates[x, z].icon.SetActive(_areActive);

                    if (cellStates[x, z].containedObject != null)
                    {
                        cellStates[x, z].containedObject.SetActive(!_areActive);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Needs gridFaders to have been created, by Start or AddGridFader.
    /// </summary>
    public void ShowGrids()
    {
        for (int i = 0; i < gridFaders.Count; i++)
        {
            gridFaders[i].FadeIn();
        }
    }

    public void HideGrids()
    {
        for (int i = 0; i < gridFaders.Count; i++)
        {
            gridFaders[i].FadeOut();
        }
    }

    /// <summary>
    /// Registers an obstacle. If the grid already exists it is initialised at once; otherwise
    /// InitializeValues or Load initialise every registered obstacle later.
    /// </summary>
    public void AddObstacle(MapObstacle _obs)
    {
        if (obstacles == null)
        {
            obstacles = new List<MapObstacle>();
        }

        obstacles.Add(_obs);

        if (cellStates != null)
        {
            _obs.Initialize();
        }
    }

    //Set up necessary data about the grid.
    public void InitializeValues()
    {
        // References are gathered again here because this can run before Start, for example
        // through Reset.
        buildingManager = FindObjectOfType<BuildingManager>();

        myRenderer = GetComponent<Renderer>();

        // A new list is made on each initialisation. deuteriumWellCount is not set back to zero
        // here.
        deuteriumWellLocations = new List<Vector3>();

        if (gridFaders != null)
        {
            gridFaders.Clear();
        }

        // A count of zero is raised to 1 so that the divisions below never divide by zero.
        if (widthInCells == 0)
            widthInCells = 1;

        if (lengthInCells == 0)
            lengthInCells = 1;

        //Create the cell data array.
        int startSize = 20; //20x20 cells start visible.
        // Same corner-cut mask as AttemptScan, using a fixed 20x20 window centred on the grid.
        int mustBehind = (startSize - 2) / 2;
        int halfWidth = startSize / 2;

        // Bottom-left corner of the starting window. Example: 128 cells give 64 - 10 = 54, so
        // columns 54 to 73 can be revealed.
        int startX = widthInCells / 2 - halfWidth;
        int startZ = lengthInCells / 2 - halfWidth;

        // World size of one cell = startScale times the transform's x/z scale, divided by the cell
        // counts. Example: startScale 10, local scale 12.8 and 128 cells give 1 unit.
        cellDimension = Vector2.Scale(startScale, new Vector2(transform.localScale.x, transform.localScale.z));
        cellDimension = Vector2.Scale(cellDimension, new Vector2(1.0f / widthInCells, 1.0f / lengthInCells));

        cellStates = new MapCellData[widthInCells, lengthInCells];

        int currentBase = 0;
        // The base index comes from stored preferences. If parsing fails, currentBase stays 0. It
        // indexes resourceMapSources and terrainTextures further down.
        int.TryParse(SecurePlayerPrefs.GetString("current_base"), out currentBase);

        for (int i = 0; i < widthInCells; i++)
        {
            for (int j = 0; j < lengthInCells; j++)
            {
                //Initialize.
                MapCellData data = new MapCellData();

                //Flip a coin to see if debris gets set for this cell.
                data.hasDebris = Random.Range(0.0f, 1.0f) <= chanceOfDebris;

                // Deuterium wells are rolled only for base 1. On any other base no cell gets a
                // well.
                if (currentBase == 1)
                    data.hasDeuteriumWell = Random.Range(0.0f, 1.0f) <= chanceOfDeuteriumWell;
                else
                    data.hasDeuteriumWell = false;

                //Set obstacle prefab name to empty so we know.
                data.prefabName = string.Empty;

                //We want to preserve symmetry in case we want
                //a circular scan area. Work from center out.
                int appliedWidth = i - startX;
                // Offsets into the starting window. Cells outside it get negative or
                // folded-negative values and so stay unexplored. Example: i = 0 gives -54.
                int appliedLength = j - startZ;

                //Choose only one side for associative values.
                int applWidth = appliedWidth >= halfWidth ? startSize - 1 - appliedWidth : appliedWidth;
                // Example (width 128): i = 100 gives an offset of 46, which folds to 19 - 46 =
                // -27, so the cell stays hidden.
                int applLength = appliedLength >= halfWidth ? startSize - 1 - appliedLength : appliedLength;

                //Check if the current cell is sufficiently covered.
                data.visibilityState = ((applWidth + applLength) >= mustBehind) ? MapCellVisibilityState.DEEP_EXPLORED : MapCellVisibilityState.NOT_EXPLORED;

                // Cells revealed at the start never get a well. Hidden cells keep their rolled
                // flags until ExploreTile spawns the object.
                if (data.visibilityState == MapCellVisibilityState.DEEP_EXPLORED)
                {
                    data.hasDeuteriumWell = false;
                }

                //Save data to array.
                cellStates[i, j] = data;

                // Only debris in the visible start area is spawned now. Hidden debris is spawned
                // when the cell is explored.
                if (data.hasDebris && data.visibilityState != MapCellVisibilityState.NOT_EXPLORED)
                {
                    numWithDebris++;
                    cellStates[i, j].debrisPrefabIndex = Random.Range(0, debrisPrefabs.Length);
                    OnObjectSpawned(i, j, 1, 1, SpawnPrefabAtCell(i, j, 1, 1, debrisPrefabs[cellStates[i, j].debrisPrefabIndex].name), MapCellPathState.IMPASSABLE);
                }

                // A well is placed only where there is no debris, matching the priority used in
                // ExploreTile.
                if (!data.hasDebris && data.hasDeuteriumWell && data.visibilityState != MapCellVisibilityState.NOT_EXPLORED)
                {
                    OnObjectSpawned(i, j, 1, 1, SpawnPrefabAtCell(i, j, 1, 1, deuteriumWellPOI.name), MapCellPathState.IMPASSABLE);
                }
            }
        }

        // Every registered obstacle is initialised once the cell array exists. The list is assumed
        // to be non-null here.
        for (int i = 0; i < obstacles.Count; i++)
        {
            obstacles[i].Initialize();
        }

        // The resource texture must be chosen before ParseResourceMap, and the fog texture must be
        // resized before it is cleared.
        resourceMap = resourceMapSources[currentBase];
        terrainMat.mainTexture = terrainTextures[currentBase];
        fogMap.Resize(resourceMap.width, resourceMap.height);

        // The fog is cleared first so that unexplored cells show black. Parsing then fills the
        // counts that UpdateResourceMap uses as budgets.
        ClearFogMap();
        ParseResourceMap();

        UpdateResourceMap(0, 0, 128, 128);
    }

    //Resize the grid display to show how many cells you are going to spawn with the creature.
    public void ResizeGridDisplay(Renderer _targetGrid, int _radius, Vector3 _newOrigin, bool _useOffset = true)
    {
        //Actual width of area.
        int n = (_radius * 2) + 1;

        // n = 2 * radius + 1 is always odd, so the area is centred on the origin cell. Example:
        // radius 2 gives a 5x5 area.
        Vector2 offset = Vector2.zero;

        if (n % 2 == 0 && _useOffset)
        {
            offset.x = offset.y = GetCellSize() / 2.0f;
        }

        //Convert to cellspace and expand.
        if (_useOffset)
        {
            // The centre cell is found from the world origin, and every unexplored cell within the
            // radius, clamped to the grid, is explored and has its fog refreshed.
            Vector2 cell = GetCellFromWorldPos(_newOrigin + new Vector3(offset.x, 0, offset.y));

            int originX = (int)cell.x;
            int originY = (int)cell.y;

            for (int i = Mathf.Max(originX - _radius, 0); i <= Mathf.Min(originX + _radius, widthInCells - 1); i++)
            {
                for (int j = Mathf.Max(originY - _radius, 0); j <= Mathf.Min(originY + _radius, lengthInCells - 1); j++)
                {
                    if (cellStates[i, j].visibilityState == MapCellVisibilityState.NOT_EXPLORED)
                    {
                        ExploreTile(i, j);
                    }
                }
            }
        }

        // Scales the grid to n cells of world size, divided by startScale to get local scale.
        // Example: n = 5, cell size 1, startScale 10 gives 0.5.
        _targetGrid.transform.localScale = new Vector3(n * GetCellSize() * (1.0f / startScale.x), 1.0f, n * GetCellSize() * (1.0f / startScale.y));
        // Tiling of n on each axis repeats the grid texture once per cell.
        _targetGrid.material.mainTextureScale = new Vector2(n, n);
        // The height is taken from the main grid display, not from the target grid.
        _targetGrid.transform.position = new Vector3(_newOrigin.x + offset.x, gridDisplayRenderer.transform.position.y, _newOrigin.z + offset.y);
    }

    /// <summary>
    /// Stretches the main grid display over the whole map, centred on the world origin, with one
    /// texture tile per cell.
    /// </summary>
    public void ResetGridDisplay()
    {
        gridDisplayRenderer.transform.localScale = new Vector3(widthInCells * cellDimension.x * (1.0f / startScale.x), 1.0f, lengthInCells * cellDimension.y * (1.0f / startScale.y));
        gridDisplayRenderer.material.mainTextureScale = new Vector2(widthInCells, lengthInCells);
        gridDisplayRenderer.transform.position = new Vector3(0, gridDisplayRenderer.transform.position.y, 0);
    }

    //IDataHandler
    public void Save(BinaryWriter _writer)
    {
        // Format: width and length, then each cell in x-major order. Load must read the fields in
        // exactly this order.
        _writer.Write(widthInCells);
        _writer.Write(lengthInCells);

        for (int i = 0; i < widthInCells; i++)
        {
            for (int j = 0; j < lengthInCells; j++)
            {
                // Every cell writes its visibility as an int. Only deep-explored cells write more,
                // so debris and wells of hidden cells are rolled again on load.
                _writer.Write((int)cellStates[i, j].visibilityState);

                // Block for deep-explored cells: hasDebris, the prefab index if there is debris, a
                // resources flag with metal and silica if it is set, then hasDeuteriumWell and the
                // well's own data. Reservations and path states are not written.
                if (cellStates[i, j].visibilityState == MapCellVisibilityState.DEEP_EXPLORED)
                {
                    _writer.Write(cellStates[i, j].hasDebris);
                    if (cellStates[i, j].hasDebris)
                    {
                        _writer.Write(cellStates[i, j].debrisPrefabIndex);
                    }

                    // Counts are written only when non-zero, and Load leaves missing counts at
                    // their defaults.
                    bool hasResources = cellStates[i, j].metalCount > 0 || cellStates[i, j].silicaCount > 0;
                    _writer.Write(hasResources);
                    if (hasResources)
                    {
                        _writer.Write(cellStates[i, j].metalCount);
                        _writer.Write(cellStates[i, j].silicaCount);
                    }

                    _writer.Write(cellStates[i, j].hasDeuteriumWell);
                    // Same condition Load uses to spawn a well before reading its data. The well's
                    // object must be the one stored in containedObject.
                    if (cellStates[i, j].hasDeuteriumWell && cellStates[i, j].visibilityState != MapCellVisibilityState.NOT_EXPLORED && !cellStates[i, j].hasDebris)
                    {
                        cellStates[i, j].containedObject.GetComponent<DeuteriumWellController>().Save(_writer);
                    }
                }
            }
        }
    }

    //IDataHandler
    public void Load(BinaryReader _reader)
    {
        // The base index is read the same way as in InitializeValues and picks the terrain and
        // resource textures.
        int currentBase = 0;
        int.TryParse(SecurePlayerPrefs.GetString("current_base"), out currentBase);

        deuteriumWellLocations = new List<Vector3>();
        buildingManager = FindObjectOfType<BuildingManager>();

        myRenderer = GetComponent<Renderer>();

        // The saved dimensions replace the configured ones, and the cell size is worked out again
        // from them.
        widthInCells = _reader.ReadInt32();
        lengthInCells = _reader.ReadInt32();

        cellDimension = Vector2.Scale(startScale, new Vector2(transform.localScale.x, transform.localScale.z));
        cellDimension = Vector2.Scale(cellDimension, new Vector2(1.0f / widthInCells, 1.0f / lengthInCells));

        cellStates = new MapCellData[widthInCells, lengthInCells];

        terrainMat.mainTexture = terrainTextures[currentBase];

        resourceMap = resourceMapSources[currentBase];

        for (int i = 0; i < widthInCells; i++)
        {
            for (int j = 0; j < lengthInCells; j++)
            {
                cellStates[i, j] = new MapCellData();

                // Reads fields in the order Save wrote them. Cells that are not deep-explored read
                // only this int.
                cellStates[i, j].visibilityState = (MapCellVisibilityState)_reader.ReadInt32();

                if (cellStates[i, j].visibilityState == MapCellVisibilityState.DEEP_EXPLORED)
                {
                    //Read debris data.
                    cellStates[i, j].hasDebris = _reader.ReadBoolean();
                    if (cellStates[i, j].hasDebris)
                    {
                        cellStates[i, j].debrisPrefabIndex = _reader.ReadInt32();
                    }

                    //Read resource data.
                    bool toRead = _reader.ReadBoolean();
                    if (toRead)
                    {
                        cellStates[i, j].metalCount = _reader.ReadInt32();
                        cellStates[i, j].silicaCount = _reader.ReadInt32();
                    }

                    //Spawn debris.
                    if (cellStates[i, j].hasDebris && cellStates[i, j].visibilityState != MapCellVisibilityState.NOT_EXPLORED)
                    {
                        // Debris is spawned from the saved prefab index, so it looks the same as
                        // before.
                        OnObjectSpawned(i, j, 1, 1, SpawnPrefabAtCell(i, j, 1, 1, debrisPrefabs[cellStates[i, j].debrisPrefabIndex].name), MapCellPathState.IMPASSABLE);
                    }

                    //Read deut data.
                    cellStates[i, j].hasDeuteriumWell = _reader.ReadBoolean();

                    //Actually spawn, the data is read at the end after deut is spawned.
                    if (!cellStates[i, j].hasDebris && cellStates[i, j].hasDeuteriumWell && cellStates[i, j].visibilityState != MapCellVisibilityState.NOT_EXPLORED)
                    {
                        // The well is spawned before its data is read, because its controller
                        // reads its own fields from the stream at this point.
                        GameObject go = SpawnPrefabAtCell(i, j, 1, 1, deuteriumWellPOI.name);
                        OnObjectSpawned(i, j, 1, 1, go, MapCellPathState.IMPASSABLE);

                        //Now the time comes. Load deuterium well value.
                        go.GetComponent<DeuteriumWellController>().Load(_reader);
                    }
                }
                else
                {
                    // Hidden cells get fresh random debris and wells, in the same way as
                    // InitializeValues.
                    cellStates[i, j].hasDebris = Random.Range(0.0f, 1.0f) <= chanceOfDebris;

                    if (currentBase == 1)
                        cellStates[i, j].hasDeuteriumWell = Random.Range(0.0f, 1.0f) <= chanceOfDeuteriumWell;
                    else
                        cellStates[i, j].hasDeuteriumWell = false;
                }
            }
        }

        for (int i = 0; i < obstacles.Count; i++)
        {
            obstacles[i].Initialize();
        }

        // Resources are parsed from the texture only for cells that are not deep-explored, so
        // explored cells keep their saved counts.
        ParseResourceMap(true);

        // The fog texture is resized and cleared here, after parsing, and the update then paints
        // the explored cells.
        fogMap.Resize(resourceMap.width, resourceMap.height);

        ClearFogMap();
        UpdateResourceMap(0, 0, 128, 128);
    }

    /// <summary>
    /// Empties the obstacle list, then rebuilds the grid from scratch, so only obstacles added
    /// later are initialised.
    /// </summary>
    public void Reset()
    {
        if (obstacles != null)
        {
            obstacles.Clear();
        }

        InitializeValues();
    }

    /// <summary>
    /// Returns 0 for coordinates outside the grid instead of throwing.
    /// </summary>
    public int GetMetalAtCell(int _x, int _z)
    {
        return (_x >= 0 && _x < widthInCells && _z >= 0 && _z < lengthInCells) ? cellStates[_x, _z].metalCount : 0;
    }

    /// <summary>
    /// No range check, unlike GetMetalAtCell, so the coordinates must be inside the grid.
    /// </summary>
    public int GetSilicaAtCell(int _x, int _z)
    {
        return cellStates[_x, _z].silicaCount;
    }

    /// <summary>
    /// Sets the count directly. Call UpdateResourceMap for the cell afterwards so the fog texture
    /// matches.
    /// </summary>
    public void SetMetalAtCell(int _x, int _z, int _amount)
    {
        cellStates[_x, _z].metalCount = _amount;
    }

    public void SetSilicaAtCell(int _x, int _z, int _amount)
    {
        cellStates[_x, _z].silicaCount = _amount;
    }

    public string GetPrefabAtCell(int _x, int _z)
    {
        return cellStates[_x, _z].prefabName;
    }

    public bool HasDebris(int _x, int _z)
    {
        return cellStates[_x, _z].hasDebris;
    }

    /// <summary>
    /// Adds to the existing reservation. A negative amount releases some.
    /// GetClosestCellWithResource subtracts reservations from the counts.
    /// </summary>
    public void ReserveMetalAtCell(int _x, int _z, int _amount)
    {
        cellStates[_x, _z].reservedMetal += _amount;
    }

    public void ReserveSilicaAtCell(int _x, int _z, int _amount)
    {
        cellStates[_x, _z].reservedSilica += _amount;
    }

    public int GetReservedMetalAtCell(int _x, int _z)
    {
        return cellStates[_x, _z].reservedMetal;
    }

    public int GetReservedSilicaAtCell(int _x, int _z)
    {
        return cellStates[_x, _z].reservedSilica;
    }

    /// <summary>
    /// Sets the debris flag, destroys the cell's icon and object, and clears the prefab name. The
    /// path state and the containedObject reference are left unchanged.
    /// </summary>
    public void SetHasDebrisAtCell(int _x, int _z, bool _hasDebris)
    {
        cellStates[_x, _z].hasDebris = _hasDebris;

        //Remove the icon if it exists.
        if (cellStates[_x, _z].icon != null)
        {
            Destroy(cellStates[_x, _z].icon);
            cellStates[_x, _z].icon = null;
        }

        //Still requires an update so it doesn't linger.
        if (cellStates[_x, _z].icon != null)
        {
            cellStates[_x, _z].icon.SetActive(true);
        }

        //Clean up.
        if (cellStates[_x, _z].containedObject != null)
        {
            // Unity destroys the object at the end of the frame. After that, the stored reference
            // compares equal to null.
            Destroy(cellStates[_x, _z].containedObject);
        }

        cellStates[_x, _z].prefabName = string.Empty;
    }

    public void SetPrefabAtCell(int _x, int _z, string _name)
    {
        cellStates[_x, _z].prefabName = _name;
    }

    /// <summary>
    /// Uses the corner-cut mask from AttemptScan and returns true as soon as any masked cell is
    /// unexplored.
    /// </summary>
    public bool CanScanAtCell(int _x, int _z, int _width, int _length)
    {
        //Lower (in both directions) than this: do nothing. Same or higher: scan.
        int mustBehind = (_width - 2) / 2;

        int halfWidth = _width / 2;

        int startX = _x;
        int startZ = _z;

        // A negative start is clamped to zero, which also moves the origin of the mask.
        if (startX < 0)
        {
            startX = 0;
        }

        if (startZ < 0)
        {
            startZ = 0;
        }

        // The upper bounds are clipped to the grid, so cells past the far edges are ignored.
        for (int i = startX; i < Mathf.Min(startX + _width, widthInCells); i++)
        {
            for (int j = startZ; j < Mathf.Min(startZ + _length, lengthInCells); j++)
            {
                //Works from the bottom left to top right.
                int x = i - startX;
                int y = j - startZ;

                int applWidth = x >= halfWidth ? _width - 1 - x : x;
                int applHeight = y >= halfWidth ? _length - 1 - y : y;

                if ((applWidth + applHeight) >= mustBehind)
                {
                    if (cellStates[i, j].visibilityState == MapCellVisibilityState.NOT_EXPLORED)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Coordinates outside the grid count as deep-explored.
    /// </summary>
    public MapCellVisibilityState GetVisibilityStateAtCell(int _x, int _z)
    {
        return (_x >= 0 && _x < widthInCells && _z >= 0 && _z < lengthInCells) ? cellStates[_x, _z].visibilityState : MapCellVisibilityState.DEEP_EXPLORED;
    }

    public MapCellPathState GetPathStateAtCell(int _x, int _z)
    {
        return cellStates[_x, _z].pathState;
    }

    public MapCellPathState GetPathStateAtCellForRovers(int _x, int _z)
    {
        MapCellPathState state = cellStates[_x, _z].pathState;

        // An impassable cell is reported as EXIT to rovers when the cell at z+1 exists and holds
        // no object. Cells on the top row stay impassable.
        if (state == MapCellPathState.IMPASSABLE && _z < lengthInCells - 1 && cellStates[_x, _z + 1].containedObject == null)
        {
            state = MapCellPathState.EXIT;
        }

        return state;
    }

    /// <summary>
    /// Does nothing before the grid exists, so obstacles or objects that register early don't
    /// throw.
    /// </summary>
    public void SetPathStateAtCell(int _x, int _z, MapCellPathState _state)
    {
        if (cellStates != null)
        {
            cellStates[_x, _z].pathState = _state;
        }
    }

    public int GetVisibilityAtCell(int _x, int _z)
    {
        int visibleSides = 0;

        if (cellStates[_x, _z].visibilityState != MapCellVisibilityState.NOT_EXPLORED)
        {
            // Bits record unexplored neighbours: 0x1 for x-1, 0x4 for x+1, 0x2 for z-1 and 0x8 for
            // z+1. A cell that is itself unexplored returns 0.
            if (_x > 0 && cellStates[_x - 1, _z].visibilityState == MapCellVisibilityState.NOT_EXPLORED)
            {
                visibleSides = 0x1;
            }

            if (_x < widthInCells - 1 && cellStates[_x + 1, _z].visibilityState == MapCellVisibilityState.NOT_EXPLORED)
            {
                visibleSides |= 0x4;
            }

            if (_z > 0 && cellStates[_x, _z - 1].visibilityState == MapCellVisibilityState.NOT_EXPLORED)
            {
                visibleSides |= 0x2;
            }

            if (_z < lengthInCells - 1 && cellStates[_x, _z + 1].visibilityState == MapCellVisibilityState.NOT_EXPLORED)
            {
                visibleSides |= 0x8;
            }

            //Getting a full set is difficult.
            if (visibleSides == 0)
            {
                visibleSides = 0x10;
            }

            visibleSides = 0x10;
        }

        return visibleSides;
    }

    /// <summary>
    /// Works out the cell size again from the current transform scale and updates the cached
    /// cellDimension, then returns the x size.
    /// </summary>
    public float GetCellSize()
    {
        cellDimension = Vector2.Scale(startScale, new Vector2(transform.localScale.x, transform.localScale.z));
        cellDimension = Vector2.Scale(cellDimension, new Vector2(1.0f / widthInCells, 1.0f / lengthInCells));
        return cellDimension.x;
    }

    public Vector2 GetCellFromWorldPos(Vector3 _pos)
    {
        Vector2 cell = new Vector2(_pos.x, _pos.z);
        // Shifts by half the grid's world size so that the grid, which is centred on the origin,
        // starts at 0. Positions off the grid give indices that are negative or too large.
        cell += new Vector2((widthInCells / 2.0f) * cellDimension.x, (lengthInCells / 2.0f) * cellDimension.y);
        cell = new Vector2(Mathf.Floor((cell.x / cellDimension.x)), Mathf.Floor((cell.y / cellDimension.y)));

        return cell;
    }

    //Returns the world position in the center of the cell at the given index into the grid.
    public Vector3 GetCenterOfCell(int _x, int _z)
    {
        // Inverse of GetCellFromWorldPos. Example: 128 cells 1 unit wide: cell 0 gives 0 - 64 +
        // 0.5 = -63.5.
        return new Vector3(_x * cellDimension.x - (widthInCells * cellDimension.x) / 2.0f + cellDimension.x / 2.0f,
            0.0f,
            _z * cellDimension.y - (lengthInCells * cellDimension.y) / 2.0f + cellDimension.y / 2.0f
        );
    }

    /// <summary>
    /// Uses GetCellFromScreenPos, so a raycast that hits nothing gives the centre of cell (0,0).
    /// </summary>
    public Vector3 GetCenterOfCellFromScreenPos(Vector2 _screenPos)
    {
        Vector2 cell = GetCellFromScreenPos(_screenPos);
        return GetCenterOfCell((int)cell.x, (int)cell.y);
    }

    public GameObject SpawnPrefabAtCellFromScreenPos(Vector2 _screenPos, int _width, int _length, string _prefabName)
    {
        Vector2 cell = GetCellFromScreenPos(_screenPos);
        return SpawnPrefabAtCell((int)cell.x, (int)cell.y, _width, _length, _prefabName);
    }

    public GameObject GetObjectAtCell(int _x, int _z)
    {
        return cellStates[_x, _z].containedObject;
    }

    //Remove an object contained to the cell. Also destroys the object.
    public void RemoveObjectAtCell(int _x, int _z, int _width, int _length)
    {
        // Looks only at the root cell's object. Width and length only set how many cells become
        // passable and where the well location was recorded.
        if (cellStates[_x, _z].containedObject != null)
        {
            // A well is recognised by prefab name, and its location is removed from the list using
            // the same footprint position SpawnPrefabAtCell recorded.
            if (cellStates[_x, _z].prefabName == deuteriumWellPOI.name)
            {
                deuteriumWellCount--;
                deuteriumWellLocations.Remove(GetWorldPosFromCell(_x, _z, _width, _length));
            }

            // The BuildingManager gets the first chance to remove the object. It is destroyed here
            // only if the manager did not take it.
            if (!buildingManager.RemoveBuilding(cellStates[_x, _z].containedObject))
            {
                Destroy(cellStates[_x, _z].containedObject);
            }

            // The footprint becomes passable and the path-changed handlers are called before the
            // cell's flags are cleared.
            OnObjectRemoved(_x, _z, _width, _length);

            cellStates[_x, _z].hasDeuteriumWell = false;
            cellStates[_x, _z].hasDebris = false;
            cellStates[_x, _z].prefabName = string.Empty;
        }
    }

    /// <summary>
    /// Averages the cell centres along the footprint's width and length, which gives the
    /// footprint's midpoint with y = 0. Example: a 2x2 at (0,0) on a 128-cell, 1-unit grid gives
    /// -63.
    /// </summary>
    public Vector3 GetWorldPosFromCell(int _x, int _z, int _areaWidth, int _areaLength)
    {
        Vector3 pos = Vector3.zero;

        //Get the width center.
        float xAvg = 0;

        for (int i = _x; i < _x + _areaWidth; i++)
        {
            xAvg += GetCenterOfCell(i, _z).x;
        }

        pos.x = xAvg / _areaWidth;

        //Get the height center.
        float zAvg = 0;

        for (int j = _z; j < _z + _areaLength; j++)
        {
            zAvg += GetCenterOfCell(_x, j).z;
        }

        pos.z = zAvg / _areaLength;

        return pos;
    }

    /// <summary>
    /// Checks every footprint cell, which must be inside the grid. A cell fails if it is
    /// impassable, has a prefab name, is unexplored, or lies outside the nearest command center's
    /// square area.
    /// </summary>
    public bool CanBuildAtCell(int _cellX, int _cellZ, int _tileWidth, int _tileLength, BuildingController[] _commandCenters, bool _useCC)
    {
        Vector2 Center = Vector2.zero;

        int Area = -1;
        float distance = -1;
        bool isCC = false;

        Vector3 cellPos = GetWorldPosFromCell(_cellX, _cellZ, 1, 1);

        bool canBuild = true;

        // The nearest command center is found by world distance to the root cell. Its cell and
        // area of effect become the limits checked below.
        if (_useCC && _commandCenters != null && _commandCenters.Length > 0)
        {
            for (int i = 0; i < _commandCenters.Length; i++)
            {
                float cDist = (_commandCenters[i].transform.position - cellPos).magnitude;
                if (distance < 0 || cDist < distance)
                {
                    Center = GetCellFromWorldPos(_commandCenters[i].transform.position);
                    Area = _commandCenters[i].GetCurrentAreaOfEffect();
                    distance = cDist;
                    isCC = true;
                }
            }
        }
        else if (_useCC)
        {
            // If command centers are required but there are none, building is refused without
            // looking at the cells.
            if (_commandCenters == null || _commandCenters.Length == 0)
            {
                return false;
            }
        }

        for (int i = _cellX; i < _cellX + _tileWidth; i++)
        {
            for (int j = _cellZ; j < _cellZ + _tileLength; j++)
            {
                //Look for a cmd center that's active.
                bool inArea = true;

                // Square area measured in cells. Example: a center at cell (60,60) with area 5
                // allows x and z from 55 to 65.
                if (isCC)
                    inArea = i <= Center.x + Area && i >= Center.x - Area && j <= Center.y + Area && j >= Center.y - Area;

                if (!inArea || cellStates[i, j].pathState == MapCellPathState.IMPASSABLE ||
                    (GetPrefabAtCell(i, j) != null && GetPrefabAtCell(i, j).Length > 0) ||
                    cellStates[i, j].visibilityState == MapCellVisibilityState.NOT_EXPLORED)
                {
                    canBuild = false;
                    break;
                }
            }

            if (!canBuild)
            {
                break;
            }
        }

        return canBuild;
    }

    //Extends >= 2x2 buildings to the left, can allow for an upgrade on > 1x1 sized buildings.
    public bool CanUpgradeAtCell(int _cellX, int _cellZ, int _tileWidth, int _tileLength)
    {
        // Shifts the anchor left and down by up to ceil(size/2) cells. Example: a 2x2 at (10,10)
        // tries anchors (10,10), (10,9), (9,10) and (9,9), in that order.
        int halfTileWidth = Mathf.CeilToInt(_tileWidth / 2.0f);
        int halfTileLength = Mathf.CeilToInt(_tileLength / 2.0f);

        bool canBuild = false;

        for (int i = _cellX; i >= Mathf.Max(_cellX - halfTileWidth, 0); i--)
        {
            for (int j = _cellZ; j >= Mathf.Max(_cellZ - halfTileLength, 0); j--)
            {
                if (i < 0)
                {
                    i = 0;
                }

                if (j < 0)
                {
                    j = 0;
                }

                canBuild = true;

                // Checks the whole footprint from this anchor. Cells past the far edge fail it.
                // The cell in use is skipped by the test below.
                for (int k = i; k < i + _tileWidth; k++)
                {
                    for (int l = j; l < j + _tileLength; l++)
                    {
                        //This is the original cell, don't overwrite it since we need its data in tacit.
                        if (k != _cellX || l != _cellZ)
                        {
                            if (k >= widthInCells || l >= lengthInCells || cellStates[k, l].pathState == MapCellPathState.IMPASSABLE ||
                                (GetPrefabAtCell(k, l) != null && GetPrefabAtCell(k, l).Length > 0))
                            {
                                canBuild = false;
                                break;
                            }
                        }
                    }

                    if (!canBuild)
                    {
                        break;
                    }
                }

                // The first anchor that fits ends both loops and the method returns true. If none
                // fits it returns false.
                if (canBuild)
                {
                    break;
                }
            }

            if (canBuild)
            {
                break;
            }
        }

        return canBuild;
    }

    /// <summary>
    /// Same anchor search as CanUpgradeAtCell, but it returns the first anchor that fits, or
    /// (-1,-1), and it also requires the original cell to be free.
    /// </summary>
    public Vector2 GetUpgradeCell(int _cellX, int _cellZ, int _tileWidth, int _tileLength)
    {
        Vector2 ret = new Vector2(-1, -1);

        // Shifts by ceil((size-1)/2). Example: a 3x3 tries shifts of up to 1, where
        // CanUpgradeAtCell allows up to 2, so the two methods can disagree.
        int halfTileWidth = Mathf.CeilToInt((_tileWidth - 1) / 2.0f);
        int halfTileLength = Mathf.CeilToInt((_tileLength - 1) / 2.0f);

        bool canBuild = false;

        for (int i = _cellX; i >= Mathf.Max(_cellX - halfTileWidth, 0); i--)
        {
            for (int j = _cellZ; j >= Mathf.Max(_cellZ - halfTileLength, 0); j--)
            {
                if (i < 0)
                {
                    i = 0;
                }

                if (j < 0)
                {
                    j = 0;
                }

                canBuild = true;

                for (int k = i; k < i + _tileWidth; k++)
                {
                    for (int l = j; l < j + _tileLength; l++)
                    {
                        if (k >= widthInCells || l >= lengthInCells || cellStates[k, l].pathState == MapCellPathState.IMPASSABLE ||
                            (GetPrefabAtCell(k, l) != null && GetPrefabAtCell(k, l).Length > 0))
                        {
                            canBuild = false;
                            break;
                        }
                    }

                    if (!canBuild)
                    {
                        break;
                    }
                }

                if (canBuild)
                {
                    ret = new Vector2(i, j);
                    break;
                }
            }

            if (canBuild)
            {
                break;
            }
        }

        return ret;
    }

    public int GetDeuteriumWellCount()
    {
        return deuteriumWellCount;
    }

    /// <summary>
    /// Returns the nearest recorded well position, or Vector3.zero when there are no wells.
    /// </summary>
    public Vector3 GetClosestWellLocation(Vector3 _pos)
    {
        Vector3 closest = Vector3.zero;
        float closestDist = -1;

        for (int i = 0; i < deuteriumWellLocations.Count; i++)
        {
            float curDist = (deuteriumWellLocations[i] - _pos).magnitude;

            if (curDist < closestDist || closestDist < 0)
            {
                closestDist = curDist;
                closest = deuteriumWellLocations[i];
            }
        }

        return closest;
    }

    /// <summary>
    /// Destroys whatever is on the root cell, then makes debris or a well directly, or asks the
    /// BuildingManager to spawn anything else after clearing the footprint. The object is placed at
    /// the footprint midpoint and stored on the root cell only, and path states are left to
    /// OnObjectSpawned.
    /// </summary>
    public GameObject SpawnPrefabAtCell(int _x, int _z, int _width, int _length, string _prefabName)
    {
        GameObject go = cellStates[_x, _z].containedObject;

        // The old object is destroyed here without updating path states, well counts or handlers.
        if (go != null)
        {
            Destroy(go);
            go = null;
        }

        for (int i = 0; i < debrisPrefabs.Length; i++)
        {
            if (_prefabName == debrisPrefabs[i].name)
            {
                go = Instantiate(debrisPrefabs[i]);
                // Random.Range with integers excludes the upper bound, so the debris turns 0, 90
                // or 180 degrees.
                go.transform.rotation = Quaternion.Euler(new Vector3(0, Random.Range(0, 3) * 90.0f, 0));
                go.transform.parent = transform;
            }
        }

        // Each well spawned adds one location and one to the count. RemoveObjectAtCell takes them
        // away again.
        if (_prefabName == deuteriumWellPOI.name)
        {
            go = Instantiate(deuteriumWellPOI);
            deuteriumWellLocations.Add(GetWorldPosFromCell(_x, _z, _width, _length));
            deuteriumWellCount++;
        }

        // Clearing the footprint first removes anything in it, such as debris or wells, before the
        // BuildingManager spawns its prefab there.
        if (go == null)
        {
            ClearArea(_x, _z, _width, _length);
            go = buildingManager.SpawnPrefab(_prefabName, _x, _z, GetWorldPosFromCell(_x, _z, _width, _length), true);
        }

        // The spawner's position is replaced by the footprint midpoint.
        go.transform.position = GetWorldPosFromCell(_x, _z, _width, _length);
        cellStates[_x, _z].prefabName = _prefabName;
        cellStates[_x, _z].containedObject = go;

        return go;
    }

    /// <summary>
    /// Removes objects cell by cell as 1x1 footprints. It can also zero the resources and refresh
    /// the fog for the area.
    /// </summary>
    public void ClearArea(int _x, int _z, int _width, int _length, bool _clearResources = false)
    {
        for (int i = _x; i < _x + _width; i++)
        {
            for (int j = _z; j < _z + _length; j++)
            {
                RemoveObjectAtCell(i, j, 1, 1);

                if (_clearResources)
                {
                    SetMetalAtCell(i, j, 0);
                    SetSilicaAtCell(i, j, 0);
                }
            }
        }

        // The fog is refreshed only when resources changed, since removing an object does not
        // change the resource texture.
        if (_clearResources)
        {
            UpdateResourceMap(_x, _z, _width, _length);
        }
    }

    /// <summary>
    /// Sets the path state of every footprint cell, stores the object on the root cell, then calls
    /// each path-changed handler once.
    /// </summary>
    public void OnObjectSpawned(int _x, int _z, int _width, int _length, GameObject _go, MapCellPathState _myState = MapCellPathState.IMPASSABLE)
    {
        for (int i = _x; i < _x + _width; i++)
        {
            for (int j = _z; j < _z + _length; j++)
            {
                SetPathStateAtCell(i, j, _myState);
            }
        }

        // Only the root cell holds the object. The other footprint cells are marked only through
        // their path state.
        cellStates[_x, _z].containedObject = _go;

        if (onPathChangedHandlers != null)
        {
            for (int i = 0; i < onPathChangedHandlers.Count; i++)
            {
                onPathChangedHandlers[i]();
            }
        }
    }

    /// <summary>
    /// Makes the footprint passable, clears the root cell's object reference and calls the
    /// handlers. The object itself is not destroyed here.
    /// </summary>
    public void OnObjectRemoved(int _x, int _z, int _width, int _length)
    {
        for (int i = _x; i < _x + _width; i++)
        {
            for (int j = _z; j < _z + _length; j++)
            {
                SetPathStateAtCell(i, j, MapCellPathState.PASSABLE);
            }
        }

        cellStates[_x, _z].containedObject = null;

        if (onPathChangedHandlers != null)
        {
            for (int i = 0; i < onPathChangedHandlers.Count; i++)
            {
                onPathChangedHandlers[i]();
            }
        }
    }
}
