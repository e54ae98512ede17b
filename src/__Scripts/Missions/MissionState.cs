/// <summary>
/// Where a daily mission stands, from the inbox to its reward. Saved as an int.
/// </summary>
public enum MissionState
{
	/// <summary>
	/// States are saved by position, so add new ones only at the end.
	/// </summary>
	NEW,
	RECEIVED,
	COMPLETE,
	WAIT_FOR_REWARD,
	FINISHED
}
