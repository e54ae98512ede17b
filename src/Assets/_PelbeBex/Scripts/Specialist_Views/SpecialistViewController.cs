/*
 * Builds the specialist roster screen with three tabs: specialists in buildings, idle specialists
 * and specialists in rovers, as grouped by SpecialistManager. Each Show method fills the scroll
 * menu with one item per specialist in its group, updates all three count labels, marks its tab
 * and plays the list's show animation. The tab it records lets Refresh rebuild the same list after
 * changes elsewhere, such as SpecialistRecruitController claiming a recruit. Hiding plays the hide
 * animation, and Update deactivates the list once that animation has finished.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpecialistViewController : MonoBehaviour {
	#region PUBLIC_FIELDS
	public GameObject activeListDisplay;
	public ScrollMenu activeMenu;

	public Image buildingTab;
	public Image idleTab;
	public Image roverTab;

	public Sprite[] tabSprites;
	public Text inRoverCountLabel;
	public Text inBuildingCountLabel;
	public Text idleCountLabel;
	public Text nextDisplay;
	#endregion

	#region PRIVATE_FIELDS
	/// <summary>
	/// Found by type and passed to each list item; this class does not call it.
	/// </summary>
	private SpecialistViewController specialistViewController;
	private BuildingInfoOverlayController specialistSelectionController;
	private TrainingBuildingInfoView trainingView;
	private LaunchPadOverlayController launchOverlayController;
	private SpecialistManager specialistManager;
	private SpecialistRecruitController recruitController;

	/// <summary>
	/// The tab last shown. Hide sets it to NONE, which stops Refresh from rebuilding and Update
	/// from writing the next-population text.
	/// </summary>
	private SpecialistTab activeTab;
	private Animator activeTabAnimator;
	private DynamicTranslationController translator;

	private enum SpecialistTab {
		NONE,
		ACTIVE,
		IDLE,
		ROVER
	}
	#endregion

	#region PUBLIC_METHODS
	// Use this for initialization
	/// <summary>
	/// Called on start.
	/// </summary>
	void Start() {
		specialistManager = FindObjectOfType<SpecialistManager>();
		recruitController = FindObjectOfType<SpecialistRecruitController>();
		specialistViewController = FindObjectOfType<SpecialistViewController>();
		
		specialistSelectionController = FindObjectOfType<BuildingInfoOverlayController>();
		trainingView = FindObjectOfType<TrainingBuildingInfoView>();
		launchOverlayController = FindObjectOfType<LaunchPadOverlayController>();
		translator = GetComponent<DynamicTranslationController>();
		
		// The list starts inactive; one of the Show methods turns it on.
		activeTabAnimator = activeListDisplay.GetComponent<Animator>();
		activeListDisplay.SetActive(false);
	}

	// Update is called once per frame
	void Update () {
		// The list is turned off only after the OnHidden state has reached normalized time 1, so
		// the hide animation plays out before the object disappears.
		if (activeListDisplay.activeSelf && activeTabAnimator.isInitialized){
			if(activeTabAnimator.GetCurrentAnimatorStateInfo(0).IsName("OnHidden")){
				if(activeTabAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >=1.0f){
					activeListDisplay.SetActive(false);
				}
			}
		}

		if(activeTab != SpecialistTab.NONE){
			nextDisplay.text = translator.GetText("next_pop") + specialistManager.GetNextSpecialistPopulation();
		}

	}

	/// <summary>
	/// Hides this menu.
	/// </summary>
	public void Hide() {
		// Only plays the hide animation; Update switches the list off later.
		HideActiveTab();
		FindObjectOfType<UIController>().ShowState("DefaultView");
	}

	/// <summary>
	/// Helper function to hide the active tab.
	/// </summary>
	private void HideActiveTab(){
		activeTabAnimator.Play("OnHidden");
		activeTab = SpecialistTab.NONE;	
	}
	/// <summary>
	/// Shows the active specialists.
	/// </summary>
	public void ShowActiveSpecialists() {
        if (GoogleAnalyticsV4.instance != null) {
            GoogleAnalyticsV4.instance.LogScreen("Active Specialists View");
        }
        // Index 1 of tabSprites marks the chosen tab and index 0 the other two.
        buildingTab.sprite = tabSprites[1];
		idleTab.sprite = tabSprites[0];
		roverTab.sprite = tabSprites[0];

		// All three groups are fetched so every count label stays current. For example, 3 in
		// buildings, 2 idle and 1 in rovers show (3), (2) and (1) whichever tab is open.
		SpecialistController[] idleSpecialists = specialistManager.GetIdleSpecialists();
		SpecialistController[] roverSpecialists = specialistManager.GetRoverSpecialists();
		SpecialistController[] activeSpecialists = specialistManager.GetActiveSpecialists();

		// One menu item per specialist in this tab's group, filled in array order.
		GameObject[] items = activeMenu.CreateMenu(activeSpecialists.Length);

		idleCountLabel.text = "(" + idleSpecialists.Length + ")";
		inRoverCountLabel.text = "(" + roverSpecialists.Length + ")";
		inBuildingCountLabel.text = "(" + activeSpecialists.Length + ")";

		int itemIndex = 0;
        SpecialistDisplayListItem curItem = null;
		for (int i = 0; i < activeSpecialists.Length; i++) {
			curItem = items[itemIndex++].GetComponent<SpecialistDisplayListItem>();
			// Each item receives the shared controllers and managers, and SetOriginalPos runs
			// before DisplaySpecialist.
			curItem.specialistViewController = specialistViewController;
			curItem.specialistSelectionController = specialistSelectionController;
			curItem.trainingView = trainingView;
			curItem.launchOverlayController = launchOverlayController;
			curItem.specialistManager = specialistManager;
			curItem.recruitController = recruitController;
            curItem.SetOriginalPos();

            curItem.DisplaySpecialist(activeSpecialists[i], "none");
		}
		// Scrolls the rebuilt menu back to its start.
		activeMenu.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

		FindObjectOfType<UIController>().ShowState("SpecialistView");
		
		activeListDisplay.SetActive(true);
		activeTabAnimator.Play("OnShown");
		
		// Stored so Refresh rebuilds this same tab.
		activeTab = SpecialistTab.ACTIVE;
	}

	/// <summary>
	/// Shows the idle specialists.
	/// </summary>
	public void ShowIdleSpecialists() {
        if (GoogleAnalyticsV4.instance != null) {
            GoogleAnalyticsV4.instance.LogScreen("Idle Specialists View");
        }
        SpecialistController[] idleSpecialists = specialistManager.GetIdleSpecialists();
		SpecialistController[] roverSpecialists = specialistManager.GetRoverSpecialists();
		SpecialistController[] activeSpecialists = specialistManager.GetActiveSpecialists();

		// Same steps as ShowActiveSpecialists, for the idle group; here the tab sprites are set
		// after the items are built.
		GameObject[] items = activeMenu.CreateMenu(idleSpecialists.Length);
		
		idleCountLabel.text = "(" + idleSpecialists.Length + ")";
		inRoverCountLabel.text = "(" + roverSpecialists.Length + ")";
		inBuildingCountLabel.text = "(" + activeSpecialists.Length + ")";

		int itemIndex = 0;
        SpecialistDisplayListItem curItem = null;
		for (int i = 0; i < idleSpecialists.Length; i++) {
			curItem = items[itemIndex++].GetComponent<SpecialistDisplayListItem>();
			curItem.specialistViewController = specialistViewController;
			curItem.specialistSelectionController = specialistSelectionController;
			curItem.trainingView = trainingView;
			curItem.launchOverlayController = launchOverlayController;
			curItem.specialistManager = specialistManager;
			curItem.recruitController = recruitController;
            curItem.SetOriginalPos();
            curItem.DisplaySpecialist(idleSpecialists[i], "none");
		}
		activeMenu.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

		buildingTab.sprite = tabSprites[0];
		idleTab.sprite = tabSprites[1];
		roverTab.sprite = tabSprites[0];

		FindObjectOfType<UIController>().ShowState("SpecialistView");
		
		activeListDisplay.SetActive(true);
		activeTabAnimator.Play("OnShown");
		
		activeTab = SpecialistTab.IDLE;
	}

	/// <summary>
	/// Shows the rover specialists.
	/// </summary>
	public void ShowRoverSpecialists() {
        if (GoogleAnalyticsV4.instance != null) {
            GoogleAnalyticsV4.instance.LogScreen("Rover Specialists View");
        }
        buildingTab.sprite = tabSprites[0];
		idleTab.sprite = tabSprites[0];
		roverTab.sprite = tabSprites[1];

		SpecialistController[] idleSpecialists = specialistManager.GetIdleSpecialists();
		SpecialistController[] roverSpecialists = specialistManager.GetRoverSpecialists();
		SpecialistController[] activeSpecialists = specialistManager.GetActiveSpecialists();

		// Same steps, for specialists in rovers.
		GameObject[] items = activeMenu.CreateMenu(roverSpecialists.Length);
		
		idleCountLabel.text = "(" + idleSpecialists.Length + ")";
		inRoverCountLabel.text = "(" + roverSpecialists.Length + ")";
		inBuildingCountLabel.text = "(" + activeSpecialists.Length + ")";

		int itemIndex = 0;
        SpecialistDisplayListItem curItem = null;
		for (int i = 0; i < roverSpecialists.Length; i++) {
			curItem = items[itemIndex++].GetComponent<SpecialistDisplayListItem>();
			curItem.specialistViewController = specialistViewController;
			curItem.specialistSelectionController = specialistSelectionController;
			curItem.trainingView = trainingView;
			curItem.launchOverlayController = launchOverlayController;
			curItem.specialistManager = specialistManager;
			curItem.recruitController = recruitController;
            curItem.SetOriginalPos();
            curItem.DisplaySpecialist(roverSpecialists[i], "none");
		}
		activeMenu.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

		FindObjectOfType<UIController>().ShowState("SpecialistView");
		
		activeListDisplay.SetActive(true);
		activeTabAnimator.Play("OnShown");
		
		activeTab = SpecialistTab.ROVER;
	}

	/// <summary>
	/// Refreshes the active list.
	/// </summary>
	public void Refresh() {
		// Rebuilds whichever tab is open; when the tab is NONE nothing happens, so a hidden list
		// is not reopened.
		if (activeTab == SpecialistTab.ACTIVE) {
			ShowActiveSpecialists();
		} else if (activeTab == SpecialistTab.ROVER) {
			ShowRoverSpecialists();
		} else if (activeTab == SpecialistTab.IDLE) {
			ShowIdleSpecialists();
		}
	}

	/// <summary>
	/// Shows the recruit controller.
	/// </summary>
	public void ShowRecruits() {
		// With a free slot the recruit choices are shown; otherwise the offer to buy a slot is
		// shown instead.
		if(specialistManager.GetNumOpenSlots() > 0){
			recruitController.DisplayRecruits();
		} else {
			recruitController.DisplaySlot();
		}
	}
	#endregion

	#region PRIVATE_METHODS

	#endregion
}
