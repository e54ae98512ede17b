/// <summary>
/// Picks a request's server; SproutManager maps each one to a ServerProfile address.
/// </summary>
public enum SproutServerType
{
	MESSAGE_SERVER,
	STATS_SERVER,
	USER_SERVER
}
