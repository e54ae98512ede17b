using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The premium currency store screen, opened wherever the balance is short.
/// </summary>
public class PremiumStoreController : MonoBehaviour
{
	public Text balanceLabel;

	// MISC DATA ===============================================================================================
	private const string STATE_NAME = "PremiumStoreOverlay";

	private UIController uiController;



	// MISC METHODS ============================================================================================
	public void ShowStore()
	{
		Refresh();
		GetUIController().ShowStateAsOverlay(STATE_NAME);
	}

	public void Hide()
	{
		GetUIController().HideOverlay(STATE_NAME);
	}

	/// <summary>
	/// Shows the balance as it is now (after a purchase, for one).
	/// </summary>
	public void Refresh()
	{
		balanceLabel.text = string.Empty + PremiumCurrencyController.GetAmount();
	}

	private UIController GetUIController()
	{
		if (uiController == null)
		{
			uiController = FindObjectOfType<UIController>();
		}

		return uiController;
	}
}
