// The addresses of one set of Sprout servers, and what the last connection test found.
[System.Serializable]
public class ServerProfile
{
	public string appName;
	public string messageServerAddress;
	public string statsServerAddress;
	public string userServerAddress;
	public ServerStatus messageServerStatus;
	public ServerStatus statsServerStatus;
	public ServerStatus userServerStatus;
}
