/// <summary>
/// Holds the bundle version string, readable from anywhere.
/// </summary>
public static class CurrentBundleVersion
{
	public static string version = "1.3.2";
}
