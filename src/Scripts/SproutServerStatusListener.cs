/// <summary>
/// One callback for each server kind, carrying that server's new availability.
/// </summary>
public interface SproutServerStatusListener
{
	void OnMessageServerStatusChange(ServerStatus _status);
	void OnStatsServerStatusChange(ServerStatus _status);
	void OnUserServerStatusChange(ServerStatus _status);
}
