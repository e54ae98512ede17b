/// <summary>
/// What a point of interest on the map offers a rover (saved as its int value).
/// </summary>
public enum POIType {
	MINING_METALS = 0,
	MINING_SILICAS,
	MINING_BOTH,
	MINING_DEUTERIUM,
	DEBRIS,
	EXPLORE,
	CRASH_RECOVERY,
	RESEARCH,
	NONE,
}
