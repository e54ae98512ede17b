/*
 * A name row in a SelectionList that shows the matching bio in the CommunicationsViewController.
 * ToggleSelected asks the parent list to select this row's index, or passes -1 to clear when the
 * row is already selected. The On callbacks recolour the row, and selecting or clearing also shows
 * or hides the bio, while OnOtherSelected only recolours it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BioListDisplayItem : MonoBehaviour, ISelectionListItem
{
	public int index;
	public Color defaultColour;
	public Color selectedColour;
	public Image background;
	public Text nameLabel;

	private CommunicationsViewController commsView;
	private SelectionList myList;
	private bool isSelected;

	void Start()
	{
		commsView = FindObjectOfType<CommunicationsViewController>();
		myList = transform.parent.GetComponent<SelectionList>();
	}

	public void DisplayEntry(string _name, int _index)
	{
		nameLabel.text = _name;
		index = _index;
	}

	public void OnSelected()
	{
		// The view is looked up again here in case OnSelected is called before Start has set it.
		if (commsView == null)
		{
			commsView = FindObjectOfType<CommunicationsViewController>();
		}

		background.color = selectedColour;
		commsView.DisplayBio(index);
		isSelected = true;
	}

	public void OnDeselected()
	{
		background.color = defaultColour;
		commsView.HideBio();
		isSelected = false;
	}

	public void OnOtherSelected()
	{
		background.color = defaultColour;
		isSelected = false;
	}

	public void OnSelectionCleared()
	{
		background.color = defaultColour;
		commsView.HideBio();
		isSelected = false;
	}

	public void ToggleSelected()
	{
		if (isSelected)
		{
			myList.SetActiveItem(-1);
		}
		else
		{
			myList.SetActiveItem(index);
		}
	}
}
