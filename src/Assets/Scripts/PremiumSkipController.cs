using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers to finish a build or upgrade at once for premium currency, priced by the time it still needs.
/// </summary>
public class PremiumSkipController : MonoBehaviour
{
	public enum PremiumSkipType
	{
		ROVER_BUILD = 0,
		ROVER_UPGRADE,
		BUILDING_BUILD,
		BUILDING_UPGRADE,
	}

	// UI ======================================================================================================
	public Text nameLabel;
	public Text timeLabel;
	public Text costLabel;
	public Image progressBar;

	// PRICE ===================================================================================================
	public float secondsPerPremium = 60f;

	// MISC DATA ===============================================================================================
	private const string STATE_NAME = "PremiumSkipOverlay";

	private UIController uiController;
	private PremiumStoreController storeController;

	private OnSkipPurchased onPurchased;
	private SkipTimeUpdate onTimeUpdate;
	private PremiumSkipType skipType;
	private Object target;
	private int cost;



	void Start()
	{
		uiController = FindObjectOfType<UIController>();
		storeController = FindObjectOfType<PremiumStoreController>();
	}

	void Update()
	{
		if (onPurchased == null)
		{
			return;
		}

		if (IsTargetFinished())
		{
			Hide();
			return;
		}

		onTimeUpdate(timeLabel);
	}



	// MISC METHODS ============================================================================================
	public void ShowPremiumSkip(OnSkipPurchased _onPurchased, SkipTimeUpdate _onTimeUpdate, float _progress, float _totalTime, string _name, PremiumSkipType _type, Object _target)
	{
		onPurchased = _onPurchased;
		onTimeUpdate = _onTimeUpdate;
		skipType = _type;
		target = _target;
		cost = Mathf.Max(1, Mathf.CeilToInt(_totalTime * (1f - Mathf.Clamp01(_progress)) / secondsPerPremium));

		nameLabel.text = _name;
		costLabel.text = string.Empty + cost;
		progressBar.fillAmount = _progress;
		onTimeUpdate(timeLabel);

		uiController.ShowStateAsOverlay(STATE_NAME);
	}

	/// <summary>
	/// The buy button: takes the price and finishes at once, or opens the store when the balance is short.
	/// While the tutorial runs, the skip is free.
	/// </summary>
	public void PurchaseSkip()
	{
		if (onPurchased == null)
		{
			return;
		}

		if (!FindObjectOfType<TutorialController>().IsRunning() && !PremiumCurrencyController.SpendAmount(cost))
		{
			storeController.ShowStore();
			return;
		}

		OnSkipPurchased finish = onPurchased;
		Hide();
		finish(true, true);
	}

	public void Hide()
	{
		onPurchased = null;
		onTimeUpdate = null;
		target = null;
		uiController.HideOverlay(STATE_NAME);
	}

	private bool IsTargetFinished()
	{
		if (target == null)
		{
			return true;
		}

		BuildingController building = target as BuildingController;

		if (building != null && skipType == PremiumSkipType.BUILDING_BUILD)
		{
			return !building.IsConstructing();
		}

		if (building != null && skipType == PremiumSkipType.BUILDING_UPGRADE)
		{
			return !building.IsUpgrading();
		}

		return false;
	}
}
