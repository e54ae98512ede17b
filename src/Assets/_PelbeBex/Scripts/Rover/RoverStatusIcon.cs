/*
 * Places a pooled UI icon over a rover on screen and shows its status sprite, ring and fill
 * amount. SetRoverStatus picks the sprite and starts per-frame tracking. Update follows the rover,
 * hides the icon and ring in sky view, and calls SetNoStatus once the rover is idle.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class RoverStatusIcon : MonoBehaviour {

	public List<Sprite> statusIconList = new List<Sprite>();
	public RoverController roverController;
	public Image displayIcon;
	public Image fillDisplay;
	public Image ringDisplay;
	
	public Vector3 offSet;
	
	private bool isDisplayingStatus;
	private PlayerController playerController;
	
	void Start () {
		playerController = FindObjectOfType<PlayerController>();
	}
	
	// Update is called once per frame
	void Update () {
		if (isDisplayingStatus)
		{
			if (roverController.IsIdle())
			{
				SetNoStatus();
			}

			if (roverController != null)
			{
				// The rover's position plus offSet is mapped to screen space, then raised by the
				// main camera's orthographic size.
				transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main,roverController.gameObject.transform.position + offSet) + new Vector2(0,Camera.main.orthographicSize);
			}

			if (playerController.IsInSkyView() && displayIcon.enabled)
			{
				displayIcon.enabled = false;
				ringDisplay.enabled = false;
			}
			else if (!playerController.IsInSkyView() && !displayIcon.enabled)
			{
				displayIcon.enabled = true;
				ringDisplay.enabled = true;
			}
		}
	}

	public void SetRoverStatus(string CurrentStatus)
	{
		// "Hide" clears the icon at once without searching the sprite list.
		if(CurrentStatus == "Hide")
		{
			SetNoStatus();
			return;
		}

		displayIcon.enabled = true;
		ringDisplay.enabled = true;
		isDisplayingStatus = true;

		for(int i = 0; i < statusIconList.Count; i++)
		{
			// Sprites must be named "Rover", then the status, then "Icon". With no match the
			// previous sprite stays; with several, the last wins.
			if (statusIconList[i].name == "Rover" + CurrentStatus + "Icon")
			{
				displayIcon.sprite = statusIconList[i];
			}
		}				
	}

	public void SetNoStatus()
	{
		displayIcon.enabled = false;		
		ringDisplay.enabled = false;
		GetComponent<PooledObject>().ReturnToPool();
		// The rover is told to release the icon before the reference is cleared.
		roverController.ReleaseStatusIcon();
		roverController = null;
		isDisplayingStatus = false;
	}

	public void SetFillAmount(float _percent)
	{
		fillDisplay.fillAmount = _percent;
	}
}
