/*
 * Drives the upgrade overlay for a single building or rover. A Display method fills the labels,
 * costs, stat bars and image for the chosen target, stores an optional completion callback and
 * shows the overlay through the UI controller. While a target is set, Update keeps the upgrade
 * button and the warning texts in line with whether the upgrade is possible right now. SoftUpgrade
 * and PremiumUpgrade attempt the upgrade; on success they redraw, animate out, hide, run the
 * callback and notify the mission manager, and the premium path also notifies the achievement
 * manager.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UpgradeOverlayController : MonoBehaviour
{

    public Text nameLabel;
    public Text upgradeLevel;
    public Text descriptionLabel;
    public Image displayImage;
    public Text timeLabel;
    public GameObject lowResourcesText;
    public GameObject noPowerText;
    public DynamicTranslationController translator;

    public GameObject softBuyButton;
    public Text silicaCostLabel;
    public Text metalCostLabel;
    public Text premiumCostLabel;
    /// <summary>
    /// Stat bars filled for the current target. The rover path writes element 3 directly for
    /// specialist slots, so the assigned array needs at least four entries whenever that stat
    /// grows.
    /// </summary>
    public UpgradeBuildingBarDisplay[] upgradeBars = new UpgradeBuildingBarDisplay[3];
    public Button upgradeButton;
    /// <summary>
    /// Next free bar slot. Both Display methods reset it to 0, and the rover path advances it once
    /// per stat shown.
    /// </summary>
    public int upgradeBarIndex;



    /// <summary>
    /// At most one of these two is set: each Display method clears the other and Hide clears both.
    /// Update and the upgrade methods branch on whichever one is non-null.
    /// </summary>
    BuildingController activeBuilding;
    RoverController activeRover;

    MissionManager missionManager;
    AchievementManager achievementManager;
    PremiumStoreController storeController;
    NewBuildingViewController newBuildingView;
    RoverManager roverManager;

    Animator myAnim;

    UIController uiController;

    /// <summary>
    /// Replaced on every Display call, even with null, and invoked only after a successful upgrade.
    /// </summary>
    public OnUpgradeFinished onUpgradeFinished;

    /// <summary>
    /// Caches the scene managers and the animator. The Display, Hide and upgrade methods use these
    /// references, so they rely on Start having run first.
    /// </summary>
    void Start()
    {
        uiController = FindObjectOfType<UIController>();
        missionManager = FindObjectOfType<MissionManager>();
        achievementManager = FindObjectOfType<AchievementManager>();
        storeController = FindObjectOfType<PremiumStoreController>();
        newBuildingView = FindObjectOfType<NewBuildingViewController>();
        roverManager = FindObjectOfType<RoverManager>();
        myAnim = GetComponent<Animator>();
    }

    void Update()
    {
        if (activeBuilding != null)
        {
            // The button is enabled only for CAN_UPGRADE. Otherwise the no-power text follows the
            // building's power state, and the low-resources text shows only for
            // NOT_ENOUGH_RESOURCES_SOFT.
            BuildingController.CanUpgradeResult upgradeResult = activeBuilding.CanUpgrade();
            if (upgradeResult == BuildingController.CanUpgradeResult.CAN_UPGRADE)
            {
                upgradeButton.interactable = true;
                noPowerText.SetActive(false);
                lowResourcesText.SetActive(false);
            }
            else if (upgradeResult != BuildingController.CanUpgradeResult.CAN_UPGRADE)
            {
                upgradeButton.interactable = false;
                noPowerText.SetActive(!activeBuilding.GetHasPower());
                lowResourcesText.SetActive(upgradeResult == BuildingController.CanUpgradeResult.NOT_ENOUGH_RESOURCES_SOFT);
            }
        }

        if (activeRover != null)
        {
            bool roverCanUpgrade = activeRover.CanUpgrade();
            // Rover state is toggled only when the button disagrees with CanUpgrade, so each frame
            // without a change leaves the widgets untouched.
            if (upgradeButton.interactable && !roverCanUpgrade)
            {
                upgradeButton.interactable = false;
                lowResourcesText.SetActive(true);
            }
            else if (!upgradeButton.interactable && roverCanUpgrade)
            {
                upgradeButton.interactable = true;
                lowResourcesText.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Clearing both targets stops Update from driving the widgets while the overlay is hidden.
    /// </summary>
    public void Hide()
    {
        activeBuilding = null;
        activeRover = null;
        uiController.HideOverlay("UpgradeOverlay");
    }

    public void DisplayBuildingUpgrade(BuildingController _building, OnUpgradeFinished _onFinished = null)
    {
        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogScreen("Building Upgrade View");
        }

        // Every bar is reset and hidden so that values from a previous target do not linger; the
        // building then fills the bars it needs.
        upgradeBarIndex = 0;

        for (int i = 0; i < upgradeBars.Length; i++)
        {
            upgradeBars[i].Reset();
            upgradeBars[i].gameObject.SetActive(false);
        }

        activeRover = null;
        activeBuilding = _building;
        nameLabel.text = activeBuilding.GetName();
        // Levels are zero-based, so +1 gives the next level and another +1 shows it one-based:
        // current level 0 reads as upgrade to level 2.
        upgradeLevel.text = translator.GetText("upgrade_to_level") + (activeBuilding.GetCurrentLevel() + 2);
        timeLabel.text = Utility.SecondsToTimeString(activeBuilding.GetUpgradeTime());
        // The sprite is matched by name; if nothing matches, the image keeps whatever sprite it
        // had before.
        for (int i = 0; i < newBuildingView.buildingSprites.Length; i++)
        {
            if (newBuildingView.buildingSprites[i].name == activeBuilding.GetSpriteName())
            {
                displayImage.sprite = newBuildingView.buildingSprites[i];
                break;
            }
        }

        activeBuilding.DisplayUpgradeStats(upgradeBars);


        int currentLevel = activeBuilding.GetCurrentLevel();
        // An upgrade is offered only below the last level index. With 4 levels, level 3 shows
        // "fully upgraded" and the buy button is hidden.
        if (currentLevel < activeBuilding.GetNumUpgradeLevels() - 1)
        {
            silicaCostLabel.text = "" + activeBuilding.GetSilicaUpgradeCost();
            metalCostLabel.text = "" + activeBuilding.GetMetalUpgradeCost();
            premiumCostLabel.text = "" + activeBuilding.GetPremiumUpgradeCost();

            descriptionLabel.text = "";

            softBuyButton.SetActive(true);
        }
        else
        {
            softBuyButton.SetActive(false);

            upgradeLevel.text = translator.GetText("fully_upgraded").ToUpper();

            descriptionLabel.text = translator.GetText("fully_upgraded").ToUpper();
        }





        onUpgradeFinished = _onFinished;
        uiController.ShowStateAsOverlay("UpgradeOverlay");
    }

    public void DisplayRoverUpgrade(RoverController _rover, OnUpgradeFinished _onFinished = null)
    {

        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogScreen("Rover Upgrade View");
        }



        activeBuilding = null;
        activeRover = _rover;
        noPowerText.SetActive(false);


        upgradeBarIndex = 0;

        // The bars are hidden here, and each stat that grows re-fills the next slot through
        // SetBarValues.
        for (int i = 0; i < upgradeBars.Length; i++)
        {
            upgradeBars[i].gameObject.SetActive(false);
        }

        nameLabel.text = _rover.name;
        upgradeLevel.text = translator.GetText("upgrade_to_level") + (_rover.GetCurrentLevel() + 2);
        // Time and cost arrays are indexed by the current level, holding the values for moving up
        // from that level.
        timeLabel.text = Utility.SecondsToTimeString(_rover.data.upgradeTimes[_rover.GetCurrentLevel()]);

        displayImage.sprite = roverManager.GetSpriteForRover(activeRover);


        int currentLevel = activeRover.GetCurrentLevel();
        if (currentLevel < activeRover.data.numUpgradeLevels - 1)
        {
            descriptionLabel.text = "";
            bool addedNewline = false;
            // Each stat that grows at the next level takes the next bar, showing current, next and
            // final-level values. Cargo values {10, 20, 30} at level 0 give a bar going from 10 to
            // 20 out of 30.
            if (_rover.data.cargoSpaceValues[currentLevel + 1] > _rover.data.cargoSpaceValues[currentLevel])
            {
                addedNewline = true;
                upgradeBars[upgradeBarIndex].SetBarValues(translator.GetText("cargo_increase"), _rover.data.cargoSpaceValues[currentLevel], _rover.data.cargoSpaceValues[currentLevel + 1], _rover.data.cargoSpaceValues[_rover.data.numUpgradeLevels - 1]);
                upgradeBarIndex++;
            }

            if (_rover.data.mineSpeedValues[currentLevel + 1] > _rover.data.mineSpeedValues[currentLevel])
            {
                // addedNewline records whether an entry already exists, so later entries are
                // preceded by a line break in the description.
                if (addedNewline == false)
                {
                    addedNewline = true;
                }
                else
                {
                    descriptionLabel.text += "\n";
                }
                upgradeBars[upgradeBarIndex].SetBarValues(translator.GetText("mine_speed_increase"), _rover.data.mineSpeedValues[currentLevel], _rover.data.mineSpeedValues[currentLevel + 1], _rover.data.mineSpeedValues[_rover.data.numUpgradeLevels - 1]);
                upgradeBarIndex++;
            }

            if (_rover.data.moveSpeedValues[currentLevel + 1] > _rover.data.moveSpeedValues[currentLevel])
            {
                if (addedNewline == false)
                {
                    addedNewline = true;
                }
                else
                {
                    descriptionLabel.text += "\n";
                }
                upgradeBars[upgradeBarIndex].SetBarValues(translator.GetText("move_speed_increase"), _rover.data.moveSpeedValues[currentLevel], _rover.data.moveSpeedValues[currentLevel + 1], _rover.data.moveSpeedValues[_rover.data.numUpgradeLevels - 1]);
                upgradeBarIndex++;
            }

            if (_rover.data.maxSpecialistValues[currentLevel + 1] > _rover.data.maxSpecialistValues[currentLevel])
            {
                if (addedNewline == false)
                {
                    addedNewline = true;
                }
                else
                {
                    descriptionLabel.text += "\n";
                }
                // Specialist slots always use bar 3 with their own icon and do not advance
                // upgradeBarIndex.
                upgradeBars[3].IconNeeded("ICON_Specialists");
                upgradeBars[3].SetBarValues(translator.GetText("spec_slot"), _rover.data.maxSpecialistValues[currentLevel], _rover.data.maxSpecialistValues[currentLevel + 1], _rover.data.maxSpecialistValues[_rover.data.numUpgradeLevels - 1]);
            }

            //If this is the last upgrade
            if (currentLevel + 2 == _rover.data.numUpgradeLevels)
            {
                if (addedNewline == false)
                {
                    addedNewline = true;
                }
                else
                {
                    descriptionLabel.text += "\n";
                }

                descriptionLabel.text += "+ " + translator.GetText("automation");
            }

            silicaCostLabel.text = "" + activeRover.data.upgradeSilicaCosts[currentLevel];
            metalCostLabel.text = "" + activeRover.data.upgradeMetalCosts[currentLevel];
            premiumCostLabel.text = "" + activeRover.data.upgradePremiumCosts[currentLevel];


            softBuyButton.SetActive(true);
            // The warning is cleared on open; Update then reveals it if CanUpgrade turns out
            // false.
            lowResourcesText.SetActive(false);
        }
        else
        {
            softBuyButton.SetActive(false);

            upgradeLevel.text = translator.GetText("fully_upgraded").ToUpper();

            descriptionLabel.text = translator.GetText("fully_upgraded").ToUpper();
        }





        onUpgradeFinished = _onFinished;
        uiController.ShowStateAsOverlay("UpgradeOverlay");
    }

    /// <summary>
    /// Spends standard resources. On failure the overlay stays open and plays the
    /// insufficient-funds animation.
    /// </summary>
    public void SoftUpgrade()
    {
        if (activeBuilding != null)
        {
            // if building, check if we can upgrade and upgrade appropriately.
            BuildingController.CanUpgradeResult attemptResult = activeBuilding.AttemptUpgrade(false);
            if (attemptResult == BuildingController.CanUpgradeResult.CAN_UPGRADE)
            {
                // Redrawing first makes the closing overlay show the post-upgrade state; Hide then
                // clears both targets before the callback and the mission report run.
                DisplayBuildingUpgrade(activeBuilding, onUpgradeFinished);
                myAnim.SetTrigger("HiddenSoft");
                Hide();
                if (onUpgradeFinished != null)
                {
                    onUpgradeFinished.Invoke();
                }

                missionManager.OnBuildingUpgradePerformed();

                activeBuilding = null;
            }
            else
            {
                myAnim.Play("UpgradeOverlay_InsufficentFundsSoft");
            }
        }

        // Hide and the Display methods keep only one target set, so after a successful building
        // branch this block is skipped.
        if (activeRover != null)
        {

            if (activeRover.AttemptUpgrade(false))
            {
                DisplayRoverUpgrade(activeRover, onUpgradeFinished);
                myAnim.SetTrigger("HiddenSoft");
                Hide();
                if (onUpgradeFinished != null)
                {
                    onUpgradeFinished.Invoke();
                }

                missionManager.OnRoverUpgradePerformed();

                activeRover = null;
            }
            else
            {
                myAnim.Play("UpgradeOverlay_InsufficentFundsSoft");
            }
        }
    }

    public void PremiumUpgrade()
    {
        if (activeBuilding != null)
        {
            // The local reference survives Hide clearing activeBuilding, so the achievement report
            // can still read prefabName.
            BuildingController upgradedBuilding = activeBuilding;
            BuildingController.CanUpgradeResult attemptResult = activeBuilding.AttemptUpgrade(true);
            // if building, check if we can upgrade and upgrade appropriately.
            if (attemptResult == BuildingController.CanUpgradeResult.CAN_UPGRADE)
            {
                // Unlike the soft path, the premium path applies the upgrade explicitly once
                // AttemptUpgrade(true) succeeds.
                activeBuilding.PerformUpgrade(true, true);

                DisplayBuildingUpgrade(activeBuilding, onUpgradeFinished);
                myAnim.SetTrigger("HiddenPremium");
                Hide();
                if (onUpgradeFinished != null)
                {
                    onUpgradeFinished.Invoke();
                }

                missionManager.OnBuildingUpgradePerformed();

                achievementManager.ReportProgress(AchievementType.UPGRADE_BUILDING, 1, upgradedBuilding.prefabName);

                activeBuilding = null;
            }
            else
            {
                // A failed premium attempt opens the premium store instead of playing the
                // insufficient-funds animation.
                storeController.ShowStore();
            }
        }

        if (activeRover != null)
        {
            // if rover, check if we can upgrade and upgrade appropriately.
            if (activeRover.AttemptUpgrade(true))
            {
                activeRover.PerformUpgrade();
                DisplayRoverUpgrade(activeRover, onUpgradeFinished);
                myAnim.SetTrigger("HiddenPremium");
                Hide();
                if (onUpgradeFinished != null)
                {
                    onUpgradeFinished.Invoke();
                }
                missionManager.OnRoverUpgradePerformed();
                // Rover upgrades are reported with an empty key, whereas building upgrades use the
                // prefab name.
                achievementManager.ReportProgress(AchievementType.UPGRADE_ROVER, 1, "");
                activeRover = null;
            }
            else
            {
                storeController.ShowStore();
            }
        }
    }
}
