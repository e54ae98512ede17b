/*
 * Positions and tints the rectangular footprint that marks where a scan will land on the map.
 * SetLevel picks the footprint size from widths and lengths at a level index, swaps the visible
 * model and caches its materials. Prepare centres the footprint on the screen's middle cell and
 * shows it. While canMove is on, Update lets a touch that starts on the footprint drag it, or a
 * tap move it, and recolours it by whether MapController allows a scan there. GetCurrentCell hands
 * the footprint's origin cell to ScanController.
 */
using UnityEngine;

public class ScanAreaController : MonoBehaviour
{
    private MapController mapController;
    private PlayerController playerController;

	/// <summary>
	/// Indexed by curLevel, so widths, lengths and levelDisplays must cover every level that is
	/// used.
	/// </summary>
	public int[] widths;
	public int[] lengths;
	public GameObject[] levelDisplays;
	public GameObject[] level1Displays;
	public GameObject[] level2Displays;
	public GameObject[] level3Displays;
	public int curLevel;

	public Color canBuildColour;
    public Color cantBuildColour;
    /// <summary>
    /// Materials of the current level's display renderers, recoloured together. Renderer.material
    /// gives each object its own instance.
    /// </summary>
    private Material[] myMaterials;

    /// <summary>
    /// Origin cell of the footprint as last placed. Update moves the footprint only when the new
    /// cell differs from it.
    /// </summary>
    private Vector2 prevCell = Vector2.zero;
    private Vector2 cellOffset;

    private bool canScan;
    private bool shouldMove;
    private bool canMove;

    void Start()
    {
    }

	public void SetLevel(int _level)
	{
		// Hides the old level's model before curLevel changes. This needs mapController, which
		// Prepare finds before its first SetLevel call.
		levelDisplays[curLevel].SetActive(false);
		curLevel = _level;

		Vector2 setPos = mapController.GetCellFromScreenPos(new Vector2(Screen.width/2f, Screen.height/2f));
		// Integer division halves the size, so a 5 by 3 footprint shifts its origin by (2,1) to
		// centre on the screen cell.
		setPos -= new Vector2(widths[curLevel]/2, lengths[curLevel]/2);
		transform.position = mapController.GetWorldPosFromCell((int)setPos.x, (int)setPos.y, widths[curLevel], lengths[curLevel]);
		// Only levels 0 to 2 refresh the cached materials; any other level keeps the previous set.
		if (curLevel == 0)
		{
			myMaterials = new Material[level1Displays.Length];
			for (int i = 0; i < level1Displays.Length; i++)
			{
				myMaterials[i] = level1Displays[i].GetComponent<Renderer>().material;
			}
		}
		if (curLevel == 1)
		{
			myMaterials = new Material[level2Displays.Length];
			for (int i = 0; i < level2Displays.Length; i++)
			{
				myMaterials[i] = level2Displays[i].GetComponent<Renderer>().material;
			}
		}
		if (curLevel == 2)
		{
			myMaterials = new Material[level3Displays.Length];
			for (int i = 0; i < level3Displays.Length; i++)
			{
				myMaterials[i] = level3Displays[i].GetComponent<Renderer>().material;
			}
		}

		for (int i = 0; i < myMaterials.Length; i++)
		{
			myMaterials[i].color = cantBuildColour;
		}
		levelDisplays[curLevel].SetActive(true);

        cellOffset = new Vector2(widths[curLevel]/2, lengths[curLevel]/2);
        canMove = false;
        prevCell = setPos;
	}

    public void Prepare()
    {
        // The first call finds the controllers and applies the current level, which builds the
        // myMaterials array that the tint loop below needs.
        if(mapController == null)
        {
            mapController = FindObjectOfType<MapController>();
            playerController = FindObjectOfType<PlayerController>();
			SetLevel(curLevel);
        }

        Vector2 setPos = mapController.GetCellFromScreenPos(new Vector2(Screen.width / 2f, Screen.height / 2f));
		transform.position = mapController.GetWorldPosFromCell((int)setPos.x - (widths[curLevel]/2), (int)setPos.y - (lengths[curLevel]/2), widths[curLevel], lengths[curLevel]);
        canScan = mapController.CanScanAtCell((int)setPos.x - (widths[curLevel]/2), (int)setPos.y - (lengths[curLevel]/2), widths[curLevel], lengths[curLevel]);
        prevCell = new Vector2((int)setPos.x - (widths[curLevel]/2), (int)setPos.y - (lengths[curLevel]/2));
        for (int i = 0; i < myMaterials.Length; i++)
        {
            myMaterials[i].color = canScan ? canBuildColour : cantBuildColour;
        }
        gameObject.SetActive(true);
    }

    void Update()
    {
        if (canMove)
        {
            Vector2 mousePos = Vector2.zero;
            bool touchBegin = false;
            bool tapped = false;

            // Reads only the first touch; mouse input is not handled.
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    touchBegin = true;
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    shouldMove = false;
                    playerController.SetCanMove(true);

                    // A touch that ends without the player having moved counts as a tap, and the
                    // footprint moves to the tapped cell.
                    if (canMove && !playerController.HasMoved())
                    {
                        tapped = true;
                    }
                }

                mousePos = Input.GetTouch(0).position;
            }

            RaycastHit hit;
            // A touch that starts on a collider two levels under this object starts a drag and
            // stops the player from panning. Any other touch lets the player move.
            if (touchBegin && Physics.Raycast(Camera.main.ScreenPointToRay(mousePos), out hit))
            {
                shouldMove = hit.collider.transform.parent != null && hit.collider.transform.parent.parent != null && hit.collider.transform.parent.parent.gameObject == gameObject;
                playerController.SetCanMove(!shouldMove);
            }

            // Subtracting cellOffset puts the touched cell at the footprint's centre; with a 3 by
            // 3 footprint, touching cell (10,7) gives origin (9,6).
            Vector2 newCell = (shouldMove || tapped) ? mapController.GetCellFromScreenPos(mousePos) - cellOffset : prevCell;

            if (newCell != prevCell)
            {
                prevCell = newCell;
                canScan = mapController.CanScanAtCell((int)newCell.x, (int)newCell.y, widths[curLevel], lengths[curLevel]);
                for (int i = 0; i < myMaterials.Length; i++)
                {
                    myMaterials[i].color = canScan ? canBuildColour : cantBuildColour;
                }
                transform.position = mapController.GetWorldPosFromCell((int)newCell.x, (int)newCell.y, widths[curLevel], lengths[curLevel]);
            }
        }
    }

    public void SetCanMove(bool _canMove)
    {
        canMove = _canMove;
        // Turning movement off also hands touch control back to the player.
        if (!canMove)
        {
            playerController.SetCanMove(true);
        }
    }

    public bool CanScan()
    {
        return canScan;
    }

    public Vector2 GetCurrentCell()
    {
        return prevCell;
    }
}
