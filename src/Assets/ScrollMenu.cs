/*
 * Lays out a grid of buttons inside this RectTransform. CreateMenu grows the rect's height to fit
 * the rows and reuses buttons from its previous call by index. It takes any extra buttons from the
 * ObjectPool found in the scene, places each by column and row, and returns surplus old buttons to
 * the pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollMenu : MonoBehaviour {

	public GameObject buttonPrefab;
	public int numberColumns = 1;

	public int buttonHeight;
	public float verticalMargin;
	public float horizontalMargin;
	public float vertDeadSpace;

	private RectTransform myRect;
	private GameObject[] buttons;

	private ObjectPool uiObjectPool;

	// Use this for initialization
	void Start () {
		myRect = GetComponent<RectTransform>();
	}
	
	/// <summary>
	/// Needs a prior CreateMenu call and an Index within the array that call built.
	/// </summary>
	public GameObject GetButtonFromIndex(int Index){
		if (buttons[Index] != null) {
			return(buttons[Index]);
		}
		return(null);
	}
	
	public GameObject[] CreateMenu(int _numButtons){

		if (myRect == null) {
			myRect = GetComponent<RectTransform>();
		}

		if (uiObjectPool == null) {
			uiObjectPool = FindObjectOfType<ObjectPool>();
		}

		// Height is rows times (buttonHeight + verticalMargin), plus one top margin and
		// vertDeadSpace, and never below the parent's height; e.g. 5 buttons, 2 columns, height
		// 50, margin 10 gives 3 rows and 10 + 60*3 = 190.
		myRect.sizeDelta = new Vector2(myRect.sizeDelta.x, Mathf.Max((verticalMargin + (buttonHeight + verticalMargin) * Mathf.CeilToInt((float)_numButtons / numberColumns)) + vertDeadSpace, transform.parent.GetComponent<RectTransform>().rect.height));	

		GameObject[] oldButtons = buttons;
		buttons = new GameObject[_numButtons];

		float columnMaxWidth = myRect.rect.width / numberColumns;

		for (int i = 0; i < _numButtons; i++){
	
			if (oldButtons == null || i >= oldButtons.Length) {
				buttons[i] = uiObjectPool.GetObjectOfType(buttonPrefab.name);
			} else {
				buttons[i] = oldButtons[i];
			}

			// Passing false keeps the button's local layout values rather than its world position.
			buttons[i].transform.SetParent(this.transform, false);
			RectTransform myButtonRect = buttons[i].GetComponent<RectTransform>();
			myButtonRect.sizeDelta = new Vector2(columnMaxWidth - (2*horizontalMargin), myButtonRect.sizeDelta.y);
			int column = i % numberColumns;
			float horizOffset = column * ((horizontalMargin) + (columnMaxWidth - (2*horizontalMargin)));
			// Row is i / numberColumns rounded down, so with those numbers i = 3 sits in column 1,
			// row 1, at y = -70.
			myButtonRect.anchoredPosition = new Vector2(horizontalMargin + horizOffset, (-1)*((verticalMargin) + (buttonHeight + verticalMargin) * Mathf.FloorToInt((float)i/numberColumns)));
		}

		if (oldButtons != null && oldButtons.Length > _numButtons) {
				for (int i = _numButtons; i < oldButtons.Length; i ++) {
					oldButtons [i].GetComponent <PooledObject> ().ReturnToPool ();
				}
		}

		return buttons;
	}

}
