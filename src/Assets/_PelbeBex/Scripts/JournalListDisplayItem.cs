/*
 * Shows one journal entry as a row in a SelectionList. The row displays its number and an unread
 * marker, and it tells CommunicationsViewController which entry to show in detail. The
 * SelectionList calls back into the row when it is selected, when another row is selected, or when
 * the selection is cleared. ToggleSelected sends clicks back to the list using the row's index.
 */
using UnityEngine;
using UnityEngine.UI;

public class JournalListDisplayItem : MonoBehaviour, ISelectionListItem
{
    /// <summary>
    /// The position of this row in the SelectionList; it is passed to SetActiveItem.
    /// </summary>
    public int index;
    public Color defaultColour;
    public Color selectedColour;
    public Image background;
    public Text nameLabel;
    public GameObject unreadDisplay;
	
    private JournalEntry entry;
    private CommunicationsViewController commsView;
    private SelectionList myList;
    private bool isSelected;
	
	// Use this for initialization
	void Start ()
    {
        commsView = FindObjectOfType<CommunicationsViewController>();
        // The row must be a direct child of the SelectionList object.
        myList = transform.parent.GetComponent<SelectionList>();
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public void DisplayEntry(JournalEntry _entry, int _index)
    {
        if (_entry != null)
        {
            // Example: an entry with data index 0 is labelled #1.
            nameLabel.text = "#" + (_entry.GetIndex() + 1);
            entry = _entry;
            unreadDisplay.SetActive(_entry.state == JournalState.UNREAD);
            index = _index;
        }
    }

    public void OnSelected()
    {
        // Looked up again here in case OnSelected runs before Start has filled the reference.
        if (commsView == null)
        {
            commsView = FindObjectOfType<CommunicationsViewController>();
        }

        background.color = selectedColour;
        commsView.DisplayEntryDetail(entry);
        isSelected = true;
        // The state is set directly on the entry, so JournalManager.MarkEntryRead and its
        // analytics event do not run from here.
        entry.state = JournalState.READ;
        unreadDisplay.SetActive(false);
    }

    public void OnDeselected()
    {
        background.color = defaultColour;
        commsView.DisplayEntryDetail(null);
        isSelected = false;
    }

    /// <summary>
    /// Only the visual state changes here. The detail view is left alone because the newly selected
    /// row fills it.
    /// </summary>
    public void OnOtherSelected()
    {
        background.color = defaultColour;
        isSelected = false;
    }

    public void OnSelectionCleared()
    {
        background.color = defaultColour;
        commsView.DisplayEntryDetail(null);
        isSelected = false;
    }

    public void ToggleSelected()
    {
        if (isSelected)
        {
            // An index of -1 asks the list to clear the selection.
            myList.SetActiveItem(-1);
        }
        else
        {
            myList.SetActiveItem(index);
        }
    }
}
