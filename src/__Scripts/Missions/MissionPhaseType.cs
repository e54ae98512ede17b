/// <summary>
/// The event a mission phase counts. Saved as an int.
/// </summary>
public enum MissionPhaseType
{
	/// <summary>
	/// The order fixes the saved ints, so add new types only at the end.
	/// </summary>
	COLLECT,
	SCAN,
	UPGRADE_BUILDING,
	UPGRADE_ROVER
}
