/*
 * Tracks one main UI state and any number of overlay states, all looked up by GameObject name.
 * Start builds the name dictionary, force-hides everything, then shows the start state and the
 * start overlays. ShowState swaps the single active state, while overlays are shown and hidden
 * independently through a list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIController : MonoBehaviour {

	public UIState startState;

	public UIState[] startOverlays;

	UIState activeState;
	GameObject activeStateObject;
	Vector2 screenScaler;
	List<UIState> activeOverlays;
	Dictionary<string, UIState> stateObjects;

	void Start () {
		// These factors map screen pixels to a 1920x1080 canvas; on a 960-wide screen x scales by
		// 2, so pixel 480 becomes 960.
		screenScaler.x = (1920f/Screen.width);
		screenScaler.y = (1080f/Screen.height);

		activeOverlays = new List<UIState> ();
		// Must run before ForceHideUI, which walks the dictionary.
		PopulateStateDictionary ();

		ForceHideUI ();

		if (startState != null) {
			ShowState (startState.gameObject.name);
		}

		for (int i = 0; i < startOverlays.Length; i ++) {
			ShowStateAsOverlay (startOverlays[i].gameObject.name);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public string GetActiveState(){
		return (activeState == null) ? (string.Empty) : (activeState.gameObject.name);
	}

	void PopulateStateDictionary(){
		stateObjects = new Dictionary<string, UIState> ();
		// Only UIState components on active objects are found, and Add throws if two of them share
		// a name.
		UIState[] children = FindObjectsOfType<UIState> ();
		for (int i = 0; i < children.Length; i ++) {
			stateObjects.Add(children[i].gameObject.name, children[i]);
		}
	}

	public void ShowState(string _stateName){
		UIState newState = null;
		if (stateObjects.TryGetValue(_stateName, out newState)) {
			// Asking for the current state again does nothing; unknown names are ignored.
			if(newState != activeState){
				HideActiveState();
				activeState = newState;
				activeState.Show();
			}
		}
	}

	//WorldPoint in Unity. Returns UI Canvas relative to 1920 x 1080 
	public Vector2 WorldToUIPoint(Vector3 _position){
		return Vector2.Scale(Camera.main.WorldToScreenPoint(_position), screenScaler);
	}

	public void HideActiveState(){
		if (activeState != null) {
			activeState.Hide();
			activeState = null;
		}
	}

	void HideAllStates(){
		foreach (KeyValuePair<string, UIState> pair in stateObjects){
			pair.Value.Hide ();
		}
		activeState = null;
	}

	public void HideAllUI(){
		// HideAllStates already hides overlays too, so HideAllOverlays then mostly empties the
		// list, since Hide on a hidden state does nothing.
		HideAllStates ();
		HideAllOverlays ();
	}

	public void ForceHideUI(){
		foreach (KeyValuePair<string, UIState> pair in stateObjects){
			pair.Value.ForceHide ();
		}
	}

	public void ShowStateAsOverlay(string _stateName){
		UIState newState = null;
		if (stateObjects.TryGetValue(_stateName, out newState)) {
			if(!activeOverlays.Contains(newState)){
				newState.Show ();
				activeOverlays.Add(newState);
			}
		}
	}

	public void HideOverlay(string _stateName){
		UIState overlay = null;
		if (stateObjects.TryGetValue(_stateName, out overlay)) {
			if(activeOverlays.Contains(overlay)){
				overlay.Hide ();
				activeOverlays.Remove(overlay);
			}
		}
	}

	private void HideAllOverlays(){
		// Iterates backward because HideOverlay removes entries from the list being walked.
		for (int i = activeOverlays.Count-1; i >= 0; i--) {
			HideOverlay(activeOverlays[i].gameObject.name);
		}
	}

	public void ShowDefaultOverlays(){
		HideAllOverlays ();

		for (int i = 0; i < startOverlays.Length; i ++) {
			ShowStateAsOverlay (startOverlays[i].gameObject.name);
		}
	}
}
