/*
 * Shows the number of idle rovers from the scene's RoverManager in a label, and shows the display
 * object only while that number is above zero.
 */
using UnityEngine;
using UnityEngine.UI;
public class RoverNotificationDisplay : MonoBehaviour {
	public GameObject displayObject;
	public Text label;

	private RoverManager roverManager;
	/// <summary>
	/// -1 never equals a real array length, so the first check always writes the label.
	/// </summary>
	private int curCount = -1;

	// Use this for initialization
	void Start () {
		roverManager = FindObjectOfType<RoverManager>();
		UpdateDisplay();
	}
	
	// Update is called once per frame
	void Update () {
		UpdateDisplay();
	}

	void UpdateDisplay()
	{
		if(roverManager != null)
		{
			int idleCount = roverManager.GetIdleRovers().Length;
			if(idleCount != curCount)
			{
				label.text = string.Empty + idleCount;
				displayObject.SetActive(idleCount > 0);
				curCount = idleCount;
			}
		}
		else
		{
			// Without a manager the display stays hidden every frame.
			displayObject.SetActive(false);
		}
	}
}
