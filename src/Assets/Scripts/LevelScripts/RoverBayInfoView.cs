/*
 * Fills a rover bay info overlay from a building and its garage component, then keeps its capacity
 * bar and rover health bars current every frame while a building is set. ShowRoverBay stores the
 * active building and rovers and picks each slot's display. Update reads those every frame. Hide
 * clears the building, which stops the per-frame refresh, and asks the building view to refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoverBayInfoView : MonoBehaviour
{
    private UIController uiController = null;
    private RoverManager roverManager = null;
    private DynamicTranslationController translator = null;
    public Image displayImage = null;
    public Text levelLabel = null;
    public Sprite[] roverBaySprites = null;
    public GameObject infoDisplay = null;
    
    private RoverGarageController activeGarage = null;
    private BuildingController activeBuilding = null;
    /// <summary>
    /// Rovers returned by the garage when the bay is shown. Update indexes roverHealthBars at the
    /// same positions, so that array needs at least as many entries as this one.
    /// </summary>
    private RoverController[] activeRovers = null;

    public Text[] roverNameLabels = null;
    public Text[] roverLevelLabels = null;
    public Image[] roverImages = null;
    public Image[] roverHealthBars = null;

    public GameObject[] roverDisplays = null;
    public GameObject[] emptyDisplays = null;
    public GameObject[] lockedDisplays = null;

    public Text[] lockedLabels = null;

    public BuildingInfoOverlayController.DisplayBar displayBar;

    void Start()
    {
        uiController = GameObject.FindObjectOfType<UIController>();
        roverManager = GameObject.FindObjectOfType<RoverManager>();
        translator = GetComponent<DynamicTranslationController>();
    }

    void Update()
    {
        if (activeBuilding != null)
        {
            displayBar.statsNumber.text = string.Empty + activeBuilding.GetResourceCapIncrease();
            // Fill is the current cap increase over the maximum; for example, 150 of 300 gives
            // 0.5.
            displayBar.statsBar.fillAmount = (float)activeBuilding.GetResourceCapIncrease() / (float)activeBuilding.GetMaxResourceCapIncrease();

            for (int i = 0; i < activeRovers.Length; i++)
            {
                if (activeRovers[i] != null)
                {
                    roverHealthBars[i].fillAmount = activeRovers[i].GetCurrentHealthAsPercent();
                }
            }
        }
    }

    public void ShowRoverBay(BuildingController _controller)
    {
        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogScreen("Building Info View");
        }
        activeBuilding = _controller;
        activeGarage = _controller.GetComponent<RoverGarageController>();

        int level = activeBuilding.GetCurrentLevel();
        // Five levels share a sprite: levels 0 to 4 use index 0 and levels 5 to 9 use index 1, so
        // the array needs an entry for every fifth level reached.
        displayImage.sprite = roverBaySprites[Mathf.FloorToInt(level / 5f)];
        // Levels are zero-based in the building and shown one-based.
        levelLabel.text = string.Empty + (level + 1);

        activeRovers = activeGarage.GetRovers();

        // Each slot turns on exactly one of its three parallel displays: a rover, an empty slot
        // inside the garage's array, or a locked slot past the end of that array. emptyDisplays
        // and lockedDisplays must be at least as long as roverDisplays.
        for (int i = 0; i < roverDisplays.Length; i++)
        {
            if (i < activeRovers.Length && activeRovers[i] != null)
            {
                roverDisplays[i].SetActive(true);
                emptyDisplays[i].SetActive(false);
                lockedDisplays[i].SetActive(false);

                roverImages[i].sprite = roverManager.GetSpriteForRover(activeRovers[i]);
                roverNameLabels[i].text = activeRovers[i].name;
                roverLevelLabels[i].text = string.Empty + (activeRovers[i].GetCurrentLevel() + 1);
            }
            else if (i < activeRovers.Length)
            {
                roverDisplays[i].SetActive(false);
                emptyDisplays[i].SetActive(true);
                lockedDisplays[i].SetActive(false);
            }
            else
            {
                roverDisplays[i].SetActive(false);
                emptyDisplays[i].SetActive(false);
                lockedDisplays[i].SetActive(true);
                // Locked slots show an unlock number of five times the slot index between two
                // translated strings; for example, slot 3 shows 15.
                lockedLabels[i].text = translator.GetText("building_locked_prefix") + (i * 5) + translator.GetText("locked_suffix");
            }
        }

        uiController.ShowStateAsOverlay("RoverBayInfoOverlay");
    }

    public void Hide()
    {
        uiController.HideOverlay("RoverBayInfoOverlay");
        if (activeBuilding != null)
        {
            activeBuilding = null;
            GameObject.FindObjectOfType<BuildingViewController>().Refresh();
        }
    }

    public void ToggleInfoBox()
    {
        infoDisplay.SetActive(!infoDisplay.activeSelf);
    }
}
