/*
 * Places a building being positioned onto map cells and keeps its can-build state and tint
 * current. ActivateMoveMode drops the building on the cell under a point a third of the way up the
 * screen, checks that cell with the map controller and turns on the grid display. Each frame,
 * Update follows a touch that began on this building's own collider, snaps the transform to the
 * cell under the finger, and rechecks buildability only when the cell changes or a required
 * neighbour is set. A tap that ends while canMove is set and the player controller reports no
 * movement jumps the building to the tapped cell. DeactivateMoveMode restores the collider scale,
 * hides the grid and resets the tint to white.
 */
using UnityEngine;

public class SnapToMapGrid : MonoBehaviour
{
    private BuildingViewController buildingView;
    private MapController mapController;
	private PlayerController playerController;
	private BuildingController controller;

	public Transform myCollider;

	private bool canBuild;
    private bool shouldMove;
    /// <summary>
    /// Cleared by ActivateMoveMode and set by SetMustBuildNextTo; while true, Update rechecks
    /// buildability every frame even without a cell change.
    /// </summary>
    private bool mustBuildSet = false;

    public GameObject buildingModeGridDisplay;
    public Color canBuildColour;
    public Color cantBuildColour;
    public SpriteRendererColourSwap[] colourSwaps;

    public bool useCC = true;

	private BuildingController[] commandCenters;

	private Vector2 prevCell = Vector2.zero;

    private GameObject mustBuildNextTo;
    private Vector2 mustBuildCell;

    private bool isInitialized = false;
    private bool canMove;

    void Start()
    {
        ActivateMoveMode();
    }

    private void Initialize()
    {
        // The lookups run once, so ActivateMoveMode can be called repeatedly without repeating
        // them.
        if (!isInitialized)
        {
            mapController = FindObjectOfType<MapController>();
            playerController = FindObjectOfType<PlayerController>();
            buildingView = FindObjectOfType<BuildingViewController>();
            controller = GetComponent<BuildingController>();
            isInitialized = true;
        }
    }

    public void ActivateMoveMode()
    {
        Initialize();

        mustBuildSet = false;
		commandCenters = FindObjectOfType<BuildingManager>().GetBuildingControllersOfType("Buildings/CommandCenterPrefab");
		int tileWidth = controller.GetTileWidth();
		int tileLength = controller.GetTileLength();
		// Unity screen coordinates start at the bottom left, so this is the horizontal centre, one
		// third up from the bottom.
		Vector2 newCell = mapController.GetCellFromScreenPos(new Vector2(Screen.width/2f, Screen.height/3f));
		transform.position = mapController.GetWorldPosFromCell((int)newCell.x, (int)newCell.y, tileWidth, tileLength);
		prevCell = newCell;
		canBuild = mapController.CanBuildAtCell((int)newCell.x, (int)newCell.y, tileWidth, tileLength, commandCenters, useCC);
		controller.SetMaterialColor(canBuild ? canBuildColour : cantBuildColour);
        for(int i = 0; i < colourSwaps.Length; i++)
        {
            colourSwaps[i].SetColour(canBuild ? "can_build" : "cant_build");
        }
        buildingView.SetCanBuild(canBuild);

        buildingModeGridDisplay.SetActive(true);
        // The collider is stretched vertically while positioning, and DeactivateMoveMode sets it
        // back to unit scale.
        myCollider.transform.localScale = new Vector3(1, 2, 1);
    }

    public void SetMustBuildNextTo(GameObject _target)
    {
        // Looked up directly rather than through Initialize, so this can run before Start has set
        // mapController.
        mapController = FindObjectOfType<MapController>();

        mustBuildNextTo = _target;
        mustBuildCell = mapController.GetCellFromWorldPos(mustBuildNextTo.transform.position);
        mustBuildSet = true;
    }

    public void DeactivateMoveMode()
    {
		myCollider.transform.localScale = new Vector3(1, 1, 1);
        buildingModeGridDisplay.SetActive(false);
        controller.SetMaterialColor(Color.white);
    }

    void Update()
    {
        Vector2 mousePos = Vector2.zero;
		int tileWidth = controller.GetTileWidth();
		int tileLength = controller.GetTileLength();
        bool touchBegin = false;
        bool newCellSet = false;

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

                if (canMove && !playerController.HasMoved())
                {
                    newCellSet = true;
                    prevCell = mapController.GetCellFromScreenPos(Input.mousePosition);
                    transform.position = mapController.GetWorldPosFromCell((int)prevCell.x, (int)prevCell.y, tileWidth, tileLength);
                }
            }

            mousePos = Input.GetTouch(0).position;
        }

        RaycastHit hit;
        if (touchBegin && Physics.Raycast(Camera.main.ScreenPointToRay(mousePos), out hit))
        {
            // Dragging starts only if the ray's first hit is a collider whose parent is this
            // object; camera movement is disabled meanwhile and re-enabled when the touch ends.
            shouldMove = hit.collider.transform.parent != null && hit.collider.transform.parent.gameObject == gameObject;
            playerController.SetCanMove(!shouldMove);
        }

        // Without a drag the previous cell is reused, so the position block below is skipped.
        Vector2 newCell = shouldMove? mapController.GetCellFromScreenPos(mousePos) : prevCell;

        if (newCell != prevCell)
        {
            prevCell = newCell;
            newCellSet = true;
			transform.position = mapController.GetWorldPosFromCell((int)newCell.x, (int)newCell.y, tileWidth, tileLength);
        }

        if(newCellSet || mustBuildSet)
        { 
			canBuild = mapController.CanBuildAtCell((int)newCell.x, (int)newCell.y, tileWidth, tileLength, commandCenters, useCC);

            if (canBuild && mustBuildNextTo != null)
            {
                // With whole-number cells this allows at most 2 cells of difference on each axis:
                // for a target at (10,10), (12,9) passes but (13,10) fails.
                canBuild = Mathf.Abs(newCell.x - mustBuildCell.x) < 2.5f && Mathf.Abs(newCell.y - mustBuildCell.y) < 2.5f;
            }

            controller.SetMaterialColor(canBuild ? canBuildColour : cantBuildColour);
            for (int i = 0; i<colourSwaps.Length; i++)
            {
                colourSwaps[i].SetColour(canBuild ? "can_build" : "cant_build");
            }
            buildingView.SetCanBuild(canBuild);
        }
    }

    public void SetCanMove(bool _canMove)
    {
        canMove = _canMove;
    }

    public bool CanBeBuilt()
    {
        return canBuild;
    }

    /// <summary>
    /// The last cell the building snapped to, updated by ActivateMoveMode and Update.
    /// </summary>
    public Vector2 GetCurrentCell()
    {
        return prevCell;
    }
}
