using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The panel shown when a rover is tapped: its list row and its cargo.
/// </summary>
public class RoverInfoDisplayController : MonoBehaviour
{
	public GameObject displayObject;
	public RoverDisplayListItem roverDisplay;
	public Text cargoLabel;

	private RoverController activeRover;

	void Update()
	{
		if (activeRover != null)
		{
			cargoLabel.text = activeRover.GetCargo() + "/" + activeRover.GetCargoSpace();
		}
		else if (displayObject.activeSelf)
		{
			Hide();
		}
	}

	public void ShowRover(RoverController _rover)
	{
		activeRover = _rover;
		roverDisplay.DisplayRover(_rover, System.Array.IndexOf(FindObjectOfType<RoverManager>().GetRovers(), _rover));
		displayObject.SetActive(true);
	}

	public void Hide()
	{
		activeRover = null;
		displayObject.SetActive(false);
	}
}
