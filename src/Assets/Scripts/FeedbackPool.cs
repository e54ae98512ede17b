/*
 * Turns resource collection events into pooled on-screen feedback items. CollectResource maps each
 * resource type to a target UI icon name and a display icon name. GetPooledObject then takes a
 * "FeedbackCollection" object from the ObjectPool found in Start, parents it under the matching
 * icon in iconsToMoveTo and hands it to its ResourceCollectionFeedbackManager. Maintenance instead
 * goes through MoveToBuilding once per target building. Both paths play the shared collect sound,
 * then SetAudio picks a per-resource clip by display icon name.
 */
using System.Collections.Generic;
using UnityEngine;

public class FeedbackPool : MonoBehaviour {

	/// <summary>
	/// Set in Awake to the most recent instance, so other code can reach the pool without holding a
	/// reference.
	/// </summary>
	public static FeedbackPool current;

	public int pooledAmount = 20;
	public GameObject pooledObject;
	public AudioSource resourceCollected;

	public AudioSource feedBackItemAudioPeople;
	public AudioSource feedBackItemAudioMetal;
	public AudioSource feedBackItemAudioMaintenance;
	public AudioSource feedBackItemAudioFood;
	public AudioSource feedBackItemAudioPower;

	ObjectPool objectPool;

	/// <summary>
	/// Candidate parents for feedback items, matched by GameObject name against the target string
	/// from CollectResource, such as "FoodIcon" or "PopulationDisplay".
	/// </summary>
	public List<GameObject> iconsToMoveTo;

	public bool canGrowObjectAmount = true;

	// Use this for initialization
	void Awake () {
		current = this;
	}

	void Start(){
		objectPool = FindObjectOfType<ObjectPool> ();
	}

	/// <summary>
	/// Each type is tested independently, and a type with no branch produces no feedback;
	/// _buildingTargets is read only for MAINTENANCE.
	/// </summary>
	public void CollectResource(GameObject Building, ResourceType TypeOfResource, int _amount, GameObject[] _buildingTargets = null){

		if (TypeOfResource == ResourceType.FOODWATER) {
			GetPooledObject (Building, "FoodIcon", "ICON_CollectFood", _amount);
		}

		if (TypeOfResource == ResourceType.POWER) {
			GetPooledObject (Building, "PowerIcon", "ICON_CollectPower", _amount);
		}

		if (TypeOfResource == ResourceType.METAL) {
			GetPooledObject (Building, "MetalIcon", "ICON_CollectMetal", _amount);
		}

		if (TypeOfResource == ResourceType.SILICA) {
			GetPooledObject (Building, "SilicaIcon", "ICON_CollectSilica", _amount);
		}

		if (TypeOfResource == ResourceType.DEUTERIUM) {
			GetPooledObject (Building, "DeuteriumIcon", "ICON_CollectDueterium", _amount);
		}

		if (TypeOfResource == ResourceType.POPULATION) {
			GetPooledObject (Building, "PopulationDisplay", "ICON_CollectPeople", _amount);
		}

		if (TypeOfResource == ResourceType.MAINTENANCE) {

			// Each target building gets its own feedback item and its own play of
			// resourceCollected, and all of them start from Building.
			for(int i = 0; i < _buildingTargets.Length; i++){
				MoveToBuilding (Building, _buildingTargets [i], "ICON_CollectMaintenance", _amount);
            }
		}
	}

	public void GetPooledObject(GameObject BuildingToMoveTo, string iconToMoveToString, string iconToMoveToDisplay, int _amount){

		//play resource collected sfx
		resourceCollected.Play();

		GameObject feedback = objectPool.GetObjectOfType("FeedbackCollection");

		//searches through the possible list of icons and sets the parent
		for (int i = 0; i < iconsToMoveTo.Count; i++) {
			if (iconToMoveToString == iconsToMoveTo [i].name) {
				feedback.transform.SetParent (iconsToMoveTo [i].transform);
				break;
			}
		}

		//resets the artifical feedback local positions
		feedback.transform.localPosition = Vector3.zero;
		feedback.transform.localScale = Vector3.one;
		//calls the function through the script
		feedback.GetComponent<ResourceCollectionFeedbackManager> ().FeedbackOverBuilding (BuildingToMoveTo, iconToMoveToDisplay, _amount);

		//this sets up the audio files
		SetAudio (feedback, iconToMoveToDisplay);
	}

	public void MoveToBuilding(GameObject _startBuilding, GameObject _targetBuilding, string _displayIconName, int _amount){

		//play resource collected sfx
		resourceCollected.Play();

		GameObject feedback = objectPool.GetObjectOfType("FeedbackCollection");
		// The target's world position is converted to screen pixels and assigned as the item's
		// position; unlike GetPooledObject, the parent is not changed here.
		feedback.transform.position = RectTransformUtility.WorldToScreenPoint (Camera.main, _targetBuilding.transform.position);
		feedback.transform.localScale = Vector3.one;

		feedback.GetComponent<ResourceCollectionFeedbackManager> ().FeedbackOverBuilding (_startBuilding, _displayIconName, _amount);

		//this sets up the audio files
		SetAudio (feedback, _displayIconName);
	}


	//this plays a unique collection sound based on our current resource 
	private void SetAudio(GameObject feedback, string iconName){

		// Metal, silica and deuterium share the metal clip; an unlisted name leaves
		// feedbackItemAudio as it was, which on a reused pooled item may be the clip from its
		// previous use.
		if (iconName == "ICON_CollectFood") {
			feedback.GetComponent<ResourceCollectionFeedbackManager> ().feedbackItemAudio = feedBackItemAudioFood;
		}
		if (iconName == "ICON_CollectPeople") {
			feedback.GetComponent<ResourceCollectionFeedbackManager> ().feedbackItemAudio = feedBackItemAudioPeople;
		}
		if (iconName == "ICON_CollectMetal" || iconName == "ICON_CollectSilica" || iconName == "ICON_CollectDueterium") {
			feedback.GetComponent<ResourceCollectionFeedbackManager> ().feedbackItemAudio = feedBackItemAudioMetal;
		}
		if (iconName == "ICON_CollectMaintenance") {
			feedback.GetComponent<ResourceCollectionFeedbackManager> ().feedbackItemAudio = feedBackItemAudioMaintenance;
		}
		if (iconName == "ICON_CollectPower") {
			feedback.GetComponent<ResourceCollectionFeedbackManager> ().feedbackItemAudio = feedBackItemAudioPower;
		}
	}

}
