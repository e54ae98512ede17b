/*
 * Holds one building type's configuration as public fields, which XmlSerializer fills through
 * BuildingXMLLoader. BuildingInfoController reads the names, texts, costs, spriteName and
 * prefabName from it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingData {
	// administrative junk
	public string name;
	/// <summary>
	/// These French variants are shown instead of the English fields when the language is French.
	/// </summary>
	public string name_FR;
	public string oneLiner;
	public string oneLiner_FR;
	public string description;
	public string description_FR;
	public string associatedSkill;
	/// <summary>
	/// Matched against sprite names in NewBuildingViewController to pick the icon.
	/// </summary>
	public string spriteName;
	
	// costs and refunds
	public int metalCost;
	/// <summary>
	/// This and metalCost are compared against the current resources before a purchase.
	/// </summary>
	public int silicaCost;
	public float powerCost;
	public int idealPowerCost;
	public int metalRefund;
	public int silicaRefund;

	// prefab related values
	public string prefabName;

	// decay
	public float decayRate;

	// times
	public float buildTime;
	public float moveTime;
	public int populationToUnlock;

	// special properties
	public bool areaOfEffect;
	public bool canTrainSpecialists;

	// level management
	public int numUpgradeLevels;

	// resource capacity
	public int resourceCapType;
	public int[] resourceCapIncreases;

	// resource generation
	public int resourceGenType;
	public int[] resourceGenPeriods;
	public int[] resourceGenAmounts;

	// upgrade costs
	public int[] metalUpgradeCosts;
	public int[] silicaUpgradeCosts;
	public int[] premiumUpgradeCosts;

	// esoteric management values
	public int[] areaOfEffectRadii;
	public int[] xTileSizes;
	public int[] zTileSizes;
	public float[] upgradeTimes;
	public float[] recoveryTimes;
	public float[] specialistTrainingSpeeds;
}
