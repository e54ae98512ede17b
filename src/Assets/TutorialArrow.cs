/*
 * Positions a tutorial arrow in one of three modes. It can be parented to a UI button, projected
 * each frame from a world object's position, or projected from a fixed world position. Every
 * setter reactivates the arrow if it is hidden, and HideButton deactivates it and clears all
 * follow targets.
 */
using UnityEngine;

public class TutorialArrow : MonoBehaviour {

	public GameObject tutorialArrowOffset;
	public float orgOffsetFromCenter;

	public RectTransform defaultParent;

	private GameObject worldObjectToFollow;
	private Vector3 positionToFollow;
	private bool followPosition;

	/// <summary>
	/// Two-argument form: the same as the overload below, but using orgOffsetFromCenter as the x
	/// offset of tutorialArrowOffset.
	/// </summary>
	public void SetArrowToButton(GameObject ButtonToAttachTo, float RotationAngleOfArrow){
		if (!gameObject.activeInHierarchy) {
			gameObject.SetActive(true);
		}

		// Follow state is cleared so Update stops moving the arrow away from the button it is now
		// parented to.
		worldObjectToFollow = null;
		positionToFollow = Vector3.zero;
		followPosition = false;

		// As a child of the button at anchored zero, the arrow moves with the button and needs no
		// per-frame update.
		transform.SetParent (ButtonToAttachTo.transform);
		GetComponent<RectTransform> ().anchoredPosition = Vector3.zero;		//might need to be offset if button pivot isn't centred.
		transform.eulerAngles = new Vector3(0, 0, RotationAngleOfArrow);
		GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
		tutorialArrowOffset.GetComponent<RectTransform>().anchoredPosition = new Vector3(orgOffsetFromCenter, 0, 0);
	}

	public void SetArrowToButton(GameObject ButtonToAttachTo, float RotationAngleOfArrow, float OffsetFromCenter){
		if (!gameObject.activeInHierarchy) {
			gameObject.SetActive(true);
		}

		worldObjectToFollow = null;
		positionToFollow = Vector3.zero;
		followPosition = false;
		
		transform.SetParent (ButtonToAttachTo.transform);
		GetComponent<RectTransform> ().anchoredPosition = Vector3.zero;
		GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
		transform.eulerAngles = new Vector3(0, 0, RotationAngleOfArrow);
		tutorialArrowOffset.GetComponent<RectTransform>().anchoredPosition = new Vector3(OffsetFromCenter, 0, 0);
	}

	public void SetArrowToGameObject(GameObject WorldObjectToAttachTo, float RotationAngleOfArrow, float OffsetFromCenter){
		if (!gameObject.activeInHierarchy) {
			gameObject.SetActive(true);
		}

		positionToFollow = Vector3.zero;
		followPosition = false;

		// The arrow is moved back under defaultParent because Update sets its screen position
		// itself.
		transform.SetParent(defaultParent);
		worldObjectToFollow = WorldObjectToAttachTo;

		GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
		transform.eulerAngles = new Vector3(0, 0, RotationAngleOfArrow);
		tutorialArrowOffset.GetComponent<RectTransform>().anchoredPosition = new Vector3(OffsetFromCenter, 0, 0);
	}

	public void SetArrowToFollowPosition(Vector3 PositionToFollow){
		if (!gameObject.activeInHierarchy) {
			gameObject.SetActive(true);
		}

		// worldObjectToFollow is not cleared here. If both targets are set, Update writes the
		// fixed position second, so it wins.
		positionToFollow = PositionToFollow;
		followPosition = true;
	}

	void Update(){
		if (worldObjectToFollow != null) {
			// The world position is converted to screen pixels, then shifted down by twice the
			// main camera's orthographic size. For example, a size of 5 moves the arrow 10 pixels
			// down.
			GetComponent<RectTransform> ().transform.position = RectTransformUtility.WorldToScreenPoint (Camera.main, worldObjectToFollow.transform.position) + new Vector2(0, - Camera.main.orthographicSize*2);
		}
		if (followPosition) {
			GetComponent<RectTransform> ().transform.position = RectTransformUtility.WorldToScreenPoint (Camera.main, positionToFollow);
		}
	}

	public void HideButton(){
		if (gameObject.activeInHierarchy) {
			gameObject.SetActive(false);
		}
		// Targets are cleared so that showing the arrow again does not resume tracking a stale
		// object or position.
		worldObjectToFollow = null;
		positionToFollow = Vector3.zero;
		followPosition = false;
	}
}
