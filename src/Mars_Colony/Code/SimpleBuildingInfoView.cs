/*
 * Fills and shows an overlay with a building's name, level, description and sprite, then keeps a
 * stat bar current while that building is active. ShowSimpleBuilding sets the active building and
 * HideSimpleBuilding clears it, which stops Update from refreshing the bar. The sprite is taken
 * from the sprite list on the NewBuildingViewController found in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleBuildingInfoView : MonoBehaviour
{
    private UIController uiController = null;
    private NewBuildingViewController newBuildingView = null;
    private DynamicTranslationController buildingMgrTranslator = null;

    public Text titleLabel = null;
    public Image buildingImage = null;
    public Text levelLabel = null;
    public GameObject infoBox = null;
    public Text descriptLabel = null;

    public BuildingInfoOverlayController.DisplayBar displayBar;

    private BuildingController activeBuilding = null;

    void Start()
    {
        uiController = GameObject.FindObjectOfType<UIController>();
        newBuildingView = GameObject.FindObjectOfType<NewBuildingViewController>();
        // Translated labels come from the DynamicTranslationController on the BuildingManager's
        // object.
        buildingMgrTranslator = GameObject.FindObjectOfType<BuildingManager>().GetComponent<DynamicTranslationController>();
    }

    void Update()
    {
        if (activeBuilding != null)
        {
            // A building with a positive area of effect shows it against its maximum; any other
            // building shows its resource capacity increase instead. For example, area 3 of a
            // maximum 6 fills half the bar.
            if (activeBuilding.GetCurrentAreaOfEffect() > 0)
            {
                displayBar.statsText.text = buildingMgrTranslator.GetText("area_of_effect");
                displayBar.statsNumber.text = string.Empty + activeBuilding.GetCurrentAreaOfEffect();
                displayBar.statsBar.fillAmount = (float)activeBuilding.GetCurrentAreaOfEffect() / (float)activeBuilding.GetMaxAreaOfEffect();
            }
            else
            {
                displayBar.statsText.text = buildingMgrTranslator.GetText("resource_capacity");
                displayBar.statsNumber.text = string.Empty + activeBuilding.GetResourceCapIncrease();
                displayBar.statsBar.fillAmount = (float)activeBuilding.GetResourceCapIncrease() / (float)activeBuilding.GetMaxResourceCapIncrease();
            }
        }
    }

    public void ShowSimpleBuilding(BuildingController _controller)
    {
        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogScreen("Building Info View");
        }

        activeBuilding = _controller;
        titleLabel.text = activeBuilding.GetName();
        // Levels are shown one-based, so level 0 displays as 1.
        levelLabel.text = string.Empty + (activeBuilding.GetCurrentLevel() + 1);
        descriptLabel.text = activeBuilding.GetDescription();

        // The first sprite whose name matches the building's sprite name is used; with no match
        // the previous sprite stays.
        for (int i = 0; i < newBuildingView.buildingSprites.Length; i++)
        {
            if (newBuildingView.buildingSprites[i].name == activeBuilding.GetSpriteName())
            {
                buildingImage.sprite = newBuildingView.buildingSprites[i];
                break;
            }
        }

        uiController.ShowStateAsOverlay("SimpleBuildingInfoOverlay");
    }

    public void HideSimpleBuilding()
    {
        activeBuilding = null;
        uiController.HideOverlay("SimpleBuildingInfoOverlay");
    }

    public void ToggleInfoWindow()
    {
        infoBox.SetActive(!infoBox.activeSelf);
    }
}
