/*
 * Each frame, Update turns mouse and touch input into movement of the rig, then advances any focus
 * glide, then checks the height against mapIconHeight and notifies the registered handlers if the
 * view has flipped. canMove blocks dragging and pinching but not focusing, and hasMoved lets other
 * code tell a tap from a drag. The move sensitivity is stored in PlayerPrefs and read once in
 * Start.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The camera rig over the base: dragging pans it, a two-finger pinch zooms its height between groundHeight and
/// skyHeight, and above mapIconHeight the map shows as icons (the sky view).
/// </summary>
public class PlayerController : MonoBehaviour
{
	public float mapIconHeight = 40f;
	public float groundHeight = 20f;
	public float skyHeight = 60f;
	public float moveSpeed = 0.05f;
	public float zoomSpeed = 0.1f;
	public float focusSpeed = 5f;

	// MISC DATA ===============================================================================================
	private bool canMove = true;
	private bool hasMoved;
	private bool isInSkyView;
	private float moveSensitivity;
	private Vector3 lastTouchPosition;
	private Vector3 focusTarget;
	private bool isFocusing;
	private List<ViewChangedHandler> viewChangedHandlers = new List<ViewChangedHandler>();

	private const string SENSITIVITY_KEY = "move_sensitivity";



	void Start()
	{
		moveSensitivity = GetMoveSensitivity();
		// Seeding the flag from the starting height means no view-changed event fires on the first
		// frame.
		isInSkyView = IsInSkyView();
	}

	void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			// The press frame only records the anchor, so the first drag delta is measured from
			// where the finger landed.
			hasMoved = false;
			lastTouchPosition = Input.mousePosition;
		}
		else if (Input.GetMouseButton(0) && canMove)
		{
			Vector3 delta = Input.mousePosition - lastTouchPosition;
			lastTouchPosition = Input.mousePosition;

			if (delta.sqrMagnitude > 0f)
			{
				hasMoved = true;
				isFocusing = false;
				// The rig moves against the drag, so the ground follows the finger; a 10-pixel
				// drag in x with moveSpeed 0.05 and sensitivity 1 shifts it by -0.5.
				transform.position -= new Vector3(delta.x, 0f, delta.y) * moveSpeed * moveSensitivity;
			}
		}

		if (Input.touchCount == 2 && canMove)
		{
			Touch first = Input.GetTouch(0);
			Touch second = Input.GetTouch(1);
			float spread = (first.position - second.position).magnitude;
			// The spread on the previous frame is rebuilt by subtracting each touch's
			// deltaPosition from its current position.
			float lastSpread = ((first.position - first.deltaPosition) - (second.position - second.deltaPosition)).magnitude;

			if (spread != lastSpread)
			{
				isFocusing = false;
				// Spreading the fingers lowers the rig: a spread that grew by 20 pixels with
				// zoomSpeed 0.1 drops the height by 2, clamped to groundHeight..skyHeight.
				float height = Mathf.Clamp(transform.position.y - (spread - lastSpread) * zoomSpeed, groundHeight, skyHeight);
				transform.position = new Vector3(transform.position.x, height, transform.position.z);
			}
		}

		if (isFocusing)
		{
			// The step grows with the remaining distance, so far targets close fast; at distance
			// 10, focusSpeed 5 and a 0.02 s frame, the step is 1. Unscaled time keeps the glide
			// going when timeScale is 0.
			transform.position = Vector3.MoveTowards(transform.position, focusTarget, focusSpeed * Time.unscaledDeltaTime * Mathf.Max(1f, Vector3.Distance(transform.position, focusTarget)));
			isFocusing = transform.position != focusTarget;
		}

		bool skyView = IsInSkyView();

		// Handlers are called only on a change of side, not on every frame spent above or below
		// mapIconHeight.
		if (skyView != isInSkyView)
		{
			isInSkyView = skyView;

			for (int i = 0; i < viewChangedHandlers.Count; i++)
			{
				if (skyView)
				{
					viewChangedHandlers[i].OnSkyViewEntered();
				}
				else
				{
					viewChangedHandlers[i].OnGroundViewEntered();
				}
			}
		}
	}



	// SENSITIVITY =============================================================================================
	public static float GetMoveSensitivity()
	{
		// Falls back to 1 when no sensitivity has been saved.
		return PlayerPrefs.GetFloat(SENSITIVITY_KEY, 1f);
	}

	public static void SaveMoveSensitivity(float _value)
	{
		PlayerPrefs.SetFloat(SENSITIVITY_KEY, _value);
		PlayerPrefs.Save();
	}

	public void SetMoveSensitivity(float _value)
	{
		moveSensitivity = _value;
		SaveMoveSensitivity(_value);
	}



	// MISC METHODS ============================================================================================
	public void SetCanMove(bool _canMove)
	{
		canMove = _canMove;
	}

	public bool IsInSkyView()
	{
		return transform.position.y > mapIconHeight;
	}

	public bool HasMoved()
	{
		return hasMoved;
	}

	public void AddViewChangedHandler(ViewChangedHandler _handler)
	{
		viewChangedHandlers.Add(_handler);
	}

	public void FocusOnPosition(Vector3 _position)
	{
		// The current height is kept, so focusing pans without zooming.
		focusTarget = new Vector3(_position.x, transform.position.y, _position.z);
		isFocusing = true;
	}

	public void FocusOnPoint(Transform _point)
	{
		FocusOnPosition(_point.position);
	}

	public void SnapToPositionOnGround(Vector3 _position)
	{
		isFocusing = false;
		// Cancels any glide so it can't pull the rig away from the snapped spot.
		transform.position = new Vector3(_position.x, groundHeight, _position.z);
	}
}
