/*
 * Fills a building shop panel from a BuildingData and handles the buy button. DisplayData picks
 * French or English text through LanguageManager and finds the icon by sprite name in
 * NewBuildingViewController. It sets the skill label through that controller's translator and
 * shows the locked overlay when BuildingManager reports the prefab as not unlocked.
 * AttemptPurchase treats the overlay's active state as the lock, checks metal and silica against
 * the costs, and on success passes the data to NewBuildingViewController.SetObject.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BuildingInfoController : MonoBehaviour {
	public GameObject lockedDisplay;
	public Text lockedDisplayLabel;
	public Text nameLabel;
	public Image icon;
	public Image lockedDisplayIcon;
	public Text descriptionLabel;
	public Text silicaCostLabel;
	public Text metalCostLabel;
	public Text oneLinerLabel;
	public Text skillLabel;
	public AudioSource buyBuildingAudio;
	public AudioSource cantBuyBuildingAudio;
	private BuildingData buildingData;
	private ResourceController resourceController;
	private NewBuildingViewController newBuildingController;
	private BuildingManager buildingManager;

	// Use this for initialization
	void Start () {
		resourceController = FindObjectOfType<ResourceController>();
		newBuildingController = FindObjectOfType<NewBuildingViewController>();
		buildingManager = FindObjectOfType<BuildingManager>();
	}

	public void DisplayData(BuildingData _data) {
		buildingData = _data;
		// DisplayData can be called before Start, so the managers are looked up here if they are
		// still missing.
		if(buildingManager == null) {
			buildingManager = FindObjectOfType<BuildingManager>();
			newBuildingController = FindObjectOfType<NewBuildingViewController>();
		}
		LanguageManager languageManager = FindObjectOfType<LanguageManager>();
		nameLabel.text = languageManager.IsFrench() ? _data.name_FR : _data.name;
		if(_data.oneLiner != null) {
			// Only the English one-liner is upper-cased.
			oneLinerLabel.text = languageManager.IsFrench() ? _data.oneLiner_FR : _data.oneLiner.ToUpper();
		}
		descriptionLabel.text = languageManager.IsFrench() ? _data.description_FR : _data.description;
		silicaCostLabel.text = "" + _data.silicaCost;
		metalCostLabel.text = "" + _data.metalCost;
		// The first sprite whose name matches wins, and with no match the icons keep their
		// previous sprites.
		for(int i = 0; i < newBuildingController.buildingSprites.Length; i++) {
			if(newBuildingController.buildingSprites[i].name == _data.spriteName) {
				icon.sprite = newBuildingController.buildingSprites[i];
				lockedDisplayIcon.sprite = newBuildingController.buildingSprites[i];
				break;
			}
		}
		// An empty or null skill shows the translated no_specialists text instead.
		if(_data.associatedSkill != null && _data.associatedSkill.Length > 0) {
			skillLabel.text = "(" + newBuildingController.translator.GetText(_data.associatedSkill).ToUpper() + ")";
		}
		else {
			skillLabel.text = "(" + newBuildingController.translator.GetText("no_specialists").ToUpper() + ")";
		}
		bool isLocked = !buildingManager.IsBuildingUnlocked(_data.prefabName);
		lockedDisplay.SetActive(isLocked);
		if(isLocked) {
			lockedDisplayLabel.text = newBuildingController.translator.GetText("generic_locked");
		}
	}
	
	public void AttemptPurchase() {
		// With no building selected or the lock showing, only the refusal sound plays.
		if(buildingData != null && !lockedDisplay.activeSelf) {
			bool isAfford = true;
			// Either resource falling short blocks the purchase: a cost of 50 metal with 40 held
			// fails even if there is enough silica.
			if(resourceController.GetCurResourceCount(ResourceType.METAL, false) < buildingData.metalCost ||
			   resourceController.GetCurResourceCount(ResourceType.SILICA, false) < buildingData.silicaCost) {
				isAfford = false;
				cantBuyBuildingAudio.Play();
				GetComponent<Animator>().SetTrigger("CanNotBuy");
			}
			if(isAfford) {
				newBuildingController.SetObject(buildingData);
				buyBuildingAudio.Play();
			}
		}
		else {
			cantBuyBuildingAudio.Play();
		}
	}

	public string GetPrefabName() {
		return buildingData.prefabName;
	}
}
