/// <summary>
/// The result recorded for each server: it answers, or it does not.
/// </summary>
public enum ServerStatus
{
	AVAILABLE,
	UNAVAILABLE
}
