/*
 * Holds the tuning numbers, grouped by name prefix, with no logic. Unity stores and shows the
 * public fields of this serializable class. No field has an initializer, so any value not set in
 * the scene reads as 0.
 */
using System;

/// <summary>
/// The numbers that tune the game, set on the ParametersManager in the scene.
/// </summary>
[Serializable]
public class GameParameters
{
	// BUILDINGS ===========================================================================================
	public float buildings_offlinePowerDecayMod;
	public float buildings_offlinePowerMinLevel;
	public float buildings_timeBeforeUpgradePrompt;
	public float buildings_timeBetweenDisasterChecks;

	// CRASH ===============================================================================================
	public int crash_happinessReward;
	/// <summary>
	/// Rewards and costs are whole numbers (int), while durations, rates and chances are floats.
	/// </summary>
	public int crash_metalReward;
	public float crash_rescueDuration;
	public int crash_silicaReward;
	public float crash_windowToRescue;

	// DECOMPRESSION =======================================================================================
	public float decompression_constantChance;
	public int decompression_happinessReward;
	public int decompression_maintenanceToFix;
	public float decompression_maxMaintenanceChanceReduction;
	public float decompression_maxSpecFatigueChance;
	public int decompression_metalReward;
	public float decompression_minMaintenanceChanceReduction;
	public float decompression_minSpecFatigueChance;
	public int decompression_silicaReward;
	public float decompression_specChanceReductionPerLevel;
	public float decompression_specialistFatigueThreshold;
	public float decompression_warningDuration;

	// FIRE ================================================================================================
	public float fire_constantChance;
	public int fire_happinessReward;
	public int fire_maintenanceToFix;
	public float fire_maxMaintenanceChanceReduction;
	public float fire_maxSpecFatigueChance;
	public int fire_metalReward;
	public float fire_minMaintenanceChanceReduction;
	public float fire_minSpecFatigueChance;
	public int fire_silicaReward;
	public float fire_specChanceReductionPerLevel;
	public float fire_specialistFatigueThreshold;
	public float fire_warningDuration;

	// POPULATION ==========================================================================================
	public int population_amountPerSpecialist;
	public float population_maxHealRate;
	public int population_maxPremiumSkillPoints;
	/// <summary>
	/// Each min/max pair is two separate fields; nothing here keeps the min at or below the max.
	/// </summary>
	public int population_maxStartHealth;
	public int population_maxStartingSkillPoints;
	public float population_minHealRate;
	public int population_minPremiumSkillPoints;
	public int population_minStartHealth;
	public int population_minStartingSkillPoints;
	public int population_premiumPerSpecSlot;

	// PREMIUM =============================================================================================
	public int premium_costPerAmazingSpecialist;
	public int premium_costToReroll;
	public int premium_perMetal;

	// SHIPPING ============================================================================================
	public float shipping_maxDangerTime;
	public float shipping_maxSafeTime;
	public float shipping_minDangerTime;
	public float shipping_minSafeTime;

	// STORM ===============================================================================================
	public int storm_happinessReward;
	public float storm_maxDuration;
	public float storm_maxSolarPanelDust;
	public float storm_maxSolarPowerOutputReduction;
	public float storm_maxTimeBetween;
	public int storm_metalReward;
	public float storm_minDuration;
	public float storm_minTimeBetween;
	public int storm_silicaReward;
	public float storm_solarPanelDustPerSecond;
}
