/*
 * Shows one feedback thread as a row in a parent SelectionList. Selecting the row tints it and
 * asks FeedbackController to display that thread; deselecting it restores the tint and closes the
 * display. ToggleSelection routes clicks through the list by listID, so the list decides which row
 * is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class SproutThreadDisplayListItem : MonoBehaviour, ISelectionListItem {

	public Text subjectLabel;
	public Text authorLabel;
	public Text dateLabel;
	public GameObject unreadDisplay;
		
	public Image background;
	public Color selectedColour;
	public Color idleColour;

	private int threadID;
	private int listID;

	SelectionList list;
	FeedbackController feedback;
	
	private bool isSelected;

	// Use this for initialization
	void Start () {
		// The row must sit directly under the SelectionList object.
		list = transform.parent.GetComponent<SelectionList>();
		feedback = FindObjectOfType<FeedbackController>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void DisplayThread(string _subject, int _numUnread, string _date, int _id, int _listID){
		threadID = _id;
		listID = _listID;
		subjectLabel.text = _subject;
		// With three unread, authorLabel shows "3". With none, the unread marker is hidden and
		// authorLabel keeps its previous text.
		if (_numUnread > 0) {
			unreadDisplay.SetActive(true);
			authorLabel.text = string.Empty + _numUnread;
		} else {
			unreadDisplay.SetActive(false);
		}
		dateLabel.text = _date;
	}
	
	public void OnSelected (){
		background.color = selectedColour;
		feedback.DisplayThread(threadID);
		isSelected = true;
	}
	
	public void OnDeselected (){
		background.color = idleColour;
		// The display is closed only when this row had opened it, so an idle row being deselected
		// does not close a thread shown by another row.
		if (isSelected) {
			feedback.HideThreadDisplay();
		}
		isSelected = false;
	}
	
	public void OnOtherSelected (){
		OnDeselected();
	}
	
	public void OnSelectionCleared (){
		OnDeselected();
	}
	
	public void ToggleSelection(){
		if (isSelected) {
			// Passing -1 clears the list's active item; otherwise this row's listID becomes
			// active.
			list.SetActiveItem(-1);
		} else {
			list.SetActiveItem(listID);
		}
	}
}
