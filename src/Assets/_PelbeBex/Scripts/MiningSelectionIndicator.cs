using UnityEngine;

/// <summary>
/// Moves a cell-snapped overlay across the map while a touch that began on it is dragged, and
/// blocks player movement meanwhile.
/// </summary>
public class MiningSelectionIndicator : MonoBehaviour {
	#region PRIVATE_FIELDS
	private PlayerController playerController;
	private MapController mapController;
	private bool shouldMove = false;
	private Vector2 prevCell;
	private Vector3 startScale;
	private int width = 2;
	private int length = 2;
	private bool isInitialized = false;
	#endregion

	#region PUBLIC_METHODS
	/// <summary>
	/// Called on start.
	/// </summary>
	void Start() {
		Initialize();
	}

	/// <summary>
	/// Initializes this instance of the class and other dependencies.
	/// </summary>
	private void Initialize() {
		// Guarded so DisplayAsSize can run before Start without the lookups or startScale being
		// redone.
		if (!isInitialized) {
			playerController = FindObjectOfType<PlayerController>();
			mapController = FindObjectOfType<MapController>();
			startScale = transform.localScale;
			isInitialized = true;
		}
	}

	/// <summary>
	/// Called every frame.
	/// </summary>
	void Update () {
		Vector2 queryPos = Vector2.zero;
		bool touching = false;

		if (Input.touchCount > 0) {
			// Only a touch that begins this frame can start or stop a drag; shouldMove then holds
			// until every touch lifts.
			if (Input.GetTouch(0).phase == TouchPhase.Began) {
				touching = true;
			}
			queryPos = Input.GetTouch(0).position;
		} else {
			shouldMove = false;
			playerController.SetCanMove(true);
		}

		if (touching) {
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay(queryPos);
			if (Physics.Raycast(ray, out hit)) {
				shouldMove = hit.collider.gameObject == gameObject;
				playerController.SetCanMove(!shouldMove);
			}
		}

		// When not dragging prevCell is reused, so the position stays where it is.
		Vector2 cellPos = shouldMove ? mapController.GetCellFromScreenPos(queryPos) : prevCell;
		if (cellPos != prevCell) {
			prevCell = cellPos;
			transform.position = mapController.GetWorldPosFromCell((int)cellPos.x, (int)cellPos.y, width, length);
		}
	}

	/// <summary>
	/// Displaies the overlay object as the provided size.
	/// </summary>
	/// <param name="_width">_width.</param>
	/// <param name="_length">_length.</param>
	public void DisplayAsSize(int _width, int _length) {
		Initialize();

		width = _width;
		length = _length;
		// Footprint in cells times cell size, e.g. 3 cells at size 2 gives scale 6; y keeps its
		// starting value.
		startScale.x = _width * mapController.GetCellSize();
		startScale.z = _length * mapController.GetCellSize();
		transform.localScale = startScale;

		Vector2 centerCell = mapController.GetCellFromScreenPos(new Vector2(Screen.width / 2.0f, Screen.height / 2.0f));
		transform.position = mapController.GetWorldPosFromCell((int)centerCell.x, (int)centerCell.y, _width, _length);
		// Keeps GetCurCell in step with the new placement.
		prevCell = centerCell;
	}

	/// <summary>
	/// Returns the current cell of the indicator in the map.
	/// </summary>
	/// <returns>The current cell.</returns>
	public Vector2 GetCurCell() {
		return prevCell;
	}
	#endregion

	#region PRIVATE_METHODS

	#endregion
}
