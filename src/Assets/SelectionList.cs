/*
 * Connects GameObjects whose ISelectionListItem components are told when one of them is selected.
 * Construct drops items lacking the component and collects the rest into a compact array, and
 * SetActiveItem notifies that array. Indices given to SetActiveItem refer to the compact array,
 * not to items.
 */
using UnityEngine;

public class SelectionList : MonoBehaviour {

	public GameObject[] items;
	public int defaultSelection;
	
	private ISelectionListItem[] itemInterfaces;
	private int activeItem = -1;
	

	// Use this for initialization
	void Start () {
		if (items != null && items.Length > 0) {
			// Builds the list without selecting the default.
			Construct(false);
		}
	}
	
	public void Construct(bool selectDefault = true){
		// Any previous selection is dropped here without calling OnDeselected.
		activeItem = -1;
		int numSelectable = 0;
		for (int i = 0; i < items.Length; i++) {
			if(items[i] == null || items[i].GetComponent<ISelectionListItem>() == null){
				// Nulling the entry lets the second loop skip it when filling itemInterfaces.
				items[i] = null;
			} else {
				numSelectable++;
			}
		}
		if (numSelectable > 0) {
			itemInterfaces = new ISelectionListItem[numSelectable];
			if (numSelectable != items.Length) {;
				Debug.LogWarning ("SelectionList: Assigned Items don't have the ISelectionListItem interface implemented. Removing " + (items.Length-numSelectable) + " Items and continuing.");
			}
			int counter = 0;
			for( int i = 0; i < items.Length; i++){
				if(items[i] != null){
					itemInterfaces[counter++] = items[i].GetComponent<ISelectionListItem>();
				}
			}
		} else {
			itemInterfaces = null;
			Debug.LogWarning ("No valid items assigned to SelectionList. Make sure your items implement ISelectionListItem.");
		}
		if (selectDefault) {
			SetActiveItem (defaultSelection);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// A negative index clears the selection and calls OnSelectionCleared on every item; an index
	/// at or past the array length is ignored entirely.
	/// </summary>
	public void SetActiveItem(int _index){
		if(itemInterfaces != null && _index < itemInterfaces.Length){
			if(activeItem > -1){
				itemInterfaces[activeItem].OnDeselected();
				activeItem = -1;
			}
			activeItem =_index;
			if(activeItem > -1){
				itemInterfaces[activeItem].OnSelected();
		
				for(int i = 0; i < itemInterfaces.Length; i++){
					if(i!=activeItem)
						itemInterfaces[i].OnOtherSelected();
				}
			} else {
				for(int i = 0; i < itemInterfaces.Length; i++){
					itemInterfaces[i].OnSelectionCleared();
				}
			}
		}
	}
	
	public int GetActiveItem(){
		return(activeItem);
	}

}
