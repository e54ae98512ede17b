/*
 * Registers a rectangular obstacle with the map and claims its cells. Start hands the component to
 * the MapController, which is found once and kept in a static field shared by all obstacles.
 * Initialize needs that controller; it snaps the object to the grid, clears the covered area and
 * reports it to OnObjectSpawned as impassable. The footprint is widthInTiles by lengthInTiles
 * cells, and its corner cell is found by moving from the centre by half the footprint in world
 * units.
 */
using UnityEngine;

public class MapObstacle : MonoBehaviour
{
    public int widthInTiles;
    public int lengthInTiles;
    public GameObject isoSprite;
    public GameObject topSprite;
    private static MapController mapController;

    void Start()
    {
        if (mapController == null)
        {
            mapController = FindObjectOfType<MapController>();
        }

        mapController.AddObstacle(this);
    }

    public void Initialize()
    {
        AlignToGrid();

        // Example: a 2 by 4 obstacle with cell size 1, centred at x 5 and z 5, gives a corner at
        // (4, 0, 3).
        Vector3 origin = transform.position - new Vector3(widthInTiles, 0, lengthInTiles) * mapController.GetCellSize() * 0.5f;
        origin.y = 0;
        Vector2 cell = mapController.GetCellFromWorldPos(origin);
        mapController.ClearArea((int)cell.x, (int)cell.y, widthInTiles, lengthInTiles, false);
        mapController.OnObjectSpawned((int)cell.x, (int)cell.y, widthInTiles, lengthInTiles, gameObject, MapCellPathState.IMPASSABLE);
    }

    void Update()
    {
		
    }

	public void Resize()
	{
		
	}

    public void AlignToGrid()
    {
        if (mapController == null)
        {
            mapController = FindObjectOfType<MapController>();
        }

        Vector3 origin = transform.position - new Vector3(widthInTiles, 0, lengthInTiles) * mapController.GetCellSize() * 0.5f;
        origin.y = 0;
        Vector2 cell = mapController.GetCellFromWorldPos(origin);
        Vector3 pos = mapController.GetWorldPosFromCell((int)cell.x, (int)cell.y, widthInTiles, lengthInTiles);
        // Only x and z are snapped; the object's height is kept.
        transform.position = new Vector3(pos.x, transform.position.y, pos.z);
    }

    public void ShowIsoSprite()
    {
        // Both sprite toggles do nothing unless topSprite is assigned.
        if (topSprite != null)
        {
            isoSprite.SetActive(true);
            topSprite.SetActive(false);
        }
    }

    public void ShowTopSprite()
    {
        if (topSprite != null)
        {
            isoSprite.SetActive(false);
            topSprite.SetActive(true);
        }
    }

    void OnDrawGizmosSelected()
    {
        if (mapController == null)
        {
            mapController = FindObjectOfType<MapController>();
        }

        Vector2 size = new Vector2(widthInTiles, lengthInTiles) * mapController.GetCellSize();

        Gizmos.color = new Color(0, 1, 0, 0.5f);
        // Drawn at ground level with the footprint's world size, using a half-transparent green.
        Gizmos.DrawCube(new Vector3(transform.position.x, 0, transform.position.z), new Vector3(size.x, 1, size.y));
    }
}
