/*
 * Refresh fills the labels from PelbeBexIAP each time the store opens, and Purchase hands the
 * chosen product id back to it.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// The premium currency store screen, opened wherever the balance is short. It lists the store's
/// premium packs, in PelbeBexIAP's product order, with their prices and sales.
/// </summary>
public class PremiumStoreController : MonoBehaviour
{
	public Text balanceLabel;
	public Text[] priceLabels;
	public Text[] saleLabels;

	// MISC DATA ===============================================================================================
	private const string STATE_NAME = "PremiumStoreOverlay";

	private UIController uiController;



	// MISC METHODS ============================================================================================
	public void ShowStore()
	{
		// Refreshing before showing keeps the balance and prices current each time the overlay
		// opens.
		Refresh();
		GetUIController().ShowStateAsOverlay(STATE_NAME);

		if (GoogleAnalyticsV4.instance != null)
		{
			GoogleAnalyticsV4.instance.LogScreen("Premium Store");
		}
	}

	public void Hide()
	{
		GetUIController().HideOverlay(STATE_NAME);
	}

	public void Refresh()
	{
		balanceLabel.text = string.Empty + PremiumCurrencyController.GetAmount();

		PelbeBexIAP iap = FindObjectOfType<PelbeBexIAP>();
		Product[] products = iap == null ? null : iap.GetProducts();

		for (int i = 0; i < priceLabels.Length; i++)
		{
			// "$--" shows whenever the IAP object is missing or has fewer products than there are
			// labels.
			priceLabels[i].text = products != null && i < products.Length ? iap.GetPriceString(products[i].definition.id) : "$--";
			int sale = iap == null ? 0 : iap.GetSaleValue(i);
			saleLabels[i].text = "+" + sale + "%";
			// A sale label is shown only for a positive sale value.
			saleLabels[i].gameObject.SetActive(sale > 0);
		}
	}

	public void Purchase(int _index)
	{
		PelbeBexIAP iap = FindObjectOfType<PelbeBexIAP>();
		Product[] products = iap == null ? null : iap.GetProducts();

		// An index beyond the product list is ignored.
		if (products != null && _index < products.Length)
		{
			iap.StartPurchase(products[_index].definition.id);
		}
	}

	private UIController GetUIController()
	{
		// The UIController is looked up on first use and then cached.
		if (uiController == null)
		{
			uiController = FindObjectOfType<UIController>();
		}

		return uiController;
	}
}
