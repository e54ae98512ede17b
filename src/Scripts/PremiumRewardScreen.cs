using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Class that triggers the "Thank You" window when the player completes a purchase.
/// Should be placed at the root of the PlanetScene (or wherever IAP callback logic will occur).
/// </summary>
public class PremiumRewardScreen : MonoBehaviour
{
	/// <summary>
	/// Reference to text object that contains the amount of Synthium the player received
	/// </summary>
	public Text rewardLabel;

	/// <summary>
	/// Reference to UI controller (to kick to a generic view).
	/// </summary>
	private UIController uiController;

	void Start()
	{
		//Store reference to the UI controller
		uiController = FindObjectOfType<UIController>();
	}

	void Update()
	{
	}

    /// <summary>
    /// Updates the reward screen and displays it.
    /// </summary>
    /// <param name="_amount">Amount.</param>
    public void Show(int _amount)
    {
        rewardLabel.text = string.Empty + _amount;
        uiController.ShowStateAsOverlay("PremiumPurchaseRewardScreen");
    }

    /// <summary>
    /// Updates the reward screen and displays it.
    /// </summary>
    /// <param name="_message">Message.</param>
    public void Show(string _message)
    {
        rewardLabel.text = _message;
        uiController.ShowStateAsOverlay("PremiumPurchaseRewardScreen");
    }

    /// <summary>
    /// Manually hiding the popup
    /// </summary>
    public void Hide()
    {
        uiController.HideOverlay("PremiumPurchaseRewardScreen");
    }
}
