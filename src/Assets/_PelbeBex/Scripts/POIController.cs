using UnityEngine;

public class POIController : MonoBehaviour {
	#region PUBLIC_FIELDS
	public POIType type;
	public float duration;
	public GameObject selectDisplay;
	public bool hasResources;
	public float resourceAmount;
	public Sprite resourceIcon;
	#endregion

	#region PRIVATE_FIELDS
	private POIOverlayController poiOverlay;
	#endregion

	#region PUBLIC_METHODS
	// Use this for initialization
	/// <summary>
	/// Called on start.
	/// </summary>
	void Start () {
		poiOverlay = FindObjectOfType<POIOverlayController>();
	}

	// Update is called once per frame
	/// <summary>
	/// Called every frame.
	/// </summary>
	void Update () {
	
	}

	/// <summary>
	/// Shows the mission launch prompt at the specified screen position.
	/// </summary>
	/// <param name="_screenPos">_screen position.</param>
	public void ShowMissionPrompt(Vector2 _screenPos) {
		if (poiOverlay == null) {
			poiOverlay = FindObjectOfType<POIOverlayController>();
		}

		poiOverlay.ShowPopup(_screenPos, this);

		if (selectDisplay != null) {
			selectDisplay.SetActive(true);
		}
	}

	/// <summary>
	/// Hides the POI selection view.
	/// </summary>
	public void HideSelection() {
		if (selectDisplay != null) {
			selectDisplay.SetActive(false);
		}
	}
	#endregion

	#region PRIVATE_METHODS

	#endregion
}
