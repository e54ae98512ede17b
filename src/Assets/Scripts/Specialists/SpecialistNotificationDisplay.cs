/*
 * Each frame, shows the SpecialistManager's open-slot count in a label and hides the display
 * object when the count is zero or no manager was found at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpecialistNotificationDisplay : MonoBehaviour
{
	public GameObject displayObject;
	public Text displayLabel;

	private SpecialistManager specialistManager;
	/// <summary>
	/// Starts at -1 so the first update writes the label for any non-negative count.
	/// </summary>
	private int curCount = -1;

	void Start()
	{
		specialistManager = FindObjectOfType<SpecialistManager>();
		UpdateDisplay();
	}

	void Update()
	{
		UpdateDisplay();
	}
	
	private void UpdateDisplay()
	{
		if(specialistManager != null)
		{
			int slotCount = specialistManager.GetNumOpenSlots();
			// UI is touched only when the count changes.
			if(slotCount != curCount)
			{
				displayLabel.text = "" + slotCount;
				displayObject.SetActive(slotCount > 0);
				curCount = slotCount;
			}
		}
		else
		{
			displayObject.SetActive(false);
		}
	}
}
