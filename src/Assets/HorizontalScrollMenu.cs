/*
 * Lays the base menu's buttons out in one row and keeps them, so a button can later be looked up
 * by the prefab name of the BuildingInfoController it carries.
 */
using UnityEngine;

/// <summary>
/// A ScrollMenu laid out in one row, whose buttons can be looked up by the building they show.
/// </summary>
public class HorizontalScrollMenu : ScrollMenu {
	public int buttonWidth;

	// MISC DATA ===============================================================================================
	private GameObject[] rowButtons = new GameObject[0];



	// MISC METHODS ============================================================================================
	public new GameObject[] CreateMenu(int _numButtons) {
		// The stored row is what GetButtonByPrefab searches; until this runs the row is empty and
		// the lookup returns null.
		rowButtons = base.CreateMenu(_numButtons);

		RectTransform myRect = GetComponent<RectTransform>();
		// The width covers the left margin, each button plus its margin, and the dead space: a
		// margin of 10, a width of 100, 3 buttons and 20 dead space give 10 + 110 × 3 + 20 = 360.
		myRect.sizeDelta = new Vector2(horizontalMargin + (buttonWidth + horizontalMargin) * _numButtons + vertDeadSpace, myRect.sizeDelta.y);

		for (int i = 0; i < rowButtons.Length; i++) {
			RectTransform buttonRect = rowButtons[i].GetComponent<RectTransform>();
			buttonRect.sizeDelta = new Vector2(buttonWidth, buttonRect.sizeDelta.y);
			buttonRect.anchoredPosition = new Vector2(horizontalMargin + (buttonWidth + horizontalMargin) * i, -verticalMargin);
		}

		return rowButtons;
	}

	public GameObject GetButtonByPrefab(string _prefabName) {
		for (int i = 0; i < rowButtons.Length; i++) {
			BuildingInfoController card = rowButtons[i].GetComponent<BuildingInfoController>();

			// Buttons without a card are skipped, and the first match is returned.
			if (card != null && card.GetPrefabName() == _prefabName) {
				return rowButtons[i];
			}
		}

		return null;
	}
}
