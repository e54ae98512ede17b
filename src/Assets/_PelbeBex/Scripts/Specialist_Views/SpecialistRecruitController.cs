using UnityEngine;
using UnityEngine.UI;

public class SpecialistRecruitController : MonoBehaviour {
	#region PUBLIC_FIELDS
	public DynamicTranslationController translator;
	public SpecialistDisplayListItem[] specialists;

	public GameObject recruitDisplay;
	public GameObject slotDisplay;
	public Text slotPurchaseLabel;

	public SelectionList specialistList;
	public Text rerollCostButtonLabel;
	public GameObject premiumConfirmButton;
	public Text premiumConfirmButtonLabel;
	public GameObject rerollButton;
	public Button confirmButton;
	#endregion

	#region PRIVATE_FIELDS
	private SpecialistManager specialistManager;
	private UIController uiController;
	private ParametersManager gameParams;
	private PremiumStoreController storeController;
	private SpecialistController[] recruitPool;
	private SpecialistController activeSpecialist;
	private int rerollCost;
	private int premiumBuyCost;
	#endregion

	#region PUBLIC_METHODS
	// Use this for initialization
	/// <summary>
	/// Called on start.
	/// </summary>
	void Start () {
		specialistManager = FindObjectOfType<SpecialistManager>();
		uiController = FindObjectOfType<UIController>();
		gameParams = FindObjectOfType<ParametersManager>();
		storeController = FindObjectOfType<PremiumStoreController>();
	}

	/// <summary>
	/// Hides this menu.
	/// </summary>
	public void Hide() {
		uiController.HideOverlay("SpecialistRecruitOverlay");
	}

	/// <summary>
	/// Displays the provided recruits for this session.
	/// </summary>
	public void DisplayRecruits() {
        if (GoogleAnalyticsV4.instance != null) {
            GoogleAnalyticsV4.instance.LogScreen("Specialists Recruit View");
        }
        slotDisplay.SetActive(false);
		recruitDisplay.SetActive(true);

		rerollCost = gameParams.GetParameters().premium_costToReroll;
		rerollCostButtonLabel.text = "" + rerollCost;

		premiumBuyCost = gameParams.GetParameters().premium_costPerAmazingSpecialist;
		premiumConfirmButtonLabel.text = "" + premiumBuyCost;

		specialistList.SetActiveItem(-1);

		if (specialistManager == null) {
			specialistManager = FindObjectOfType<SpecialistManager>();
		}

		recruitPool = specialistManager.GetRecruits();
		for (int i = 0; i < recruitPool.Length; i++) {
			specialists[i].DisplaySpecialist(recruitPool[i], "none");
		}

		// Show the overlay
		uiController.ShowStateAsOverlay("SpecialistRecruitOverlay");
	}

	/// <summary>
	/// Displays the slot view which shows the option to purchase a specialist slot.
	/// </summary>
	public void DisplaySlot() {
		slotDisplay.SetActive(true);
		recruitDisplay.SetActive(false);

		slotPurchaseLabel.text = "" + gameParams.GetParameters().population_premiumPerSpecSlot;

		// Show the overlay
		uiController.ShowStateAsOverlay("SpecialistRecruitOverlay");
	}

	/// <summary>
	/// Attmepts to purchase a specialist slot with premium currency.
	/// </summary>
	public void AttemptBuySlot() {
		int buyCost = gameParams.GetParameters().population_premiumPerSpecSlot;

		if (PremiumCurrencyController.SpendAmount(buyCost)) {
			specialistManager.AddSpecialistSlot(true);
			FindObjectOfType<SpecialistViewController>().Refresh();

			Hide();
		} else {
			storeController.ShowStore();
		}
	}

	/// <summary>
	/// Selects the provided specialist controller for admission into the colony.
	/// </summary>
	/// <param name="_controller">_controller.</param>
	public void SelectSpecialist(SpecialistController _controller) {
		activeSpecialist = _controller;

		if (activeSpecialist == null) {
			confirmButton.interactable = activeSpecialist != null;
			confirmButton.gameObject.SetActive(true);
			premiumConfirmButton.SetActive(false);
		} else {
			confirmButton.interactable = activeSpecialist != null;
			confirmButton.gameObject.SetActive(activeSpecialist != recruitPool[3]);
			premiumConfirmButton.SetActive(activeSpecialist == recruitPool[3]);
		}
	}

	/// <summary>
	/// Recruits the active specialist.
	/// </summary>
	public void RecruitSpecialist() {
		// Iterate through the list of recruits until we find the one
		// that is active. Claim the recruit based on it's index.
		bool canProceed = true;
		for (int i = 0; i < recruitPool.Length; i++) {
			if (recruitPool[i] == activeSpecialist) {
				if (i == 3) {
					if (PremiumCurrencyController.SpendAmount(premiumBuyCost)) {
						GetComponent<Animator>().SetTrigger("HiddenPremium");
					} else {
						canProceed = false;
						storeController.ShowStore();
					}
				} else {
					GetComponent<Animator>().SetTrigger("HiddenSoft" + i);
				}

				if (canProceed) {
					specialistManager.ClaimRecruit(i);
					FindObjectOfType<SpecialistViewController>().Refresh();

					Hide();
				}

				break;
			}
		}
	}

	/// <summary>
	/// Called when the reroll button has been clicked
	/// </summary>
	public void Reroll() {
		// Spend the currency and generate a new list of recruits
		if (PremiumCurrencyController.SpendAmount(rerollCost)) {
			specialistManager.GenerateRecruits(true);
			DisplayRecruits();
		} else {
			storeController.ShowStore();
		}
	}

	#endregion

	#region PRIVATE_METHODS

	#endregion
}
