// Stand-in for the Google Analytics V4 Unity plug-in: it records what it is told.
using System.Collections.Generic;

public class GoogleAnalyticsV4
{
    public static GoogleAnalyticsV4 instance = new GoogleAnalyticsV4();

    /// <summary>The screens logged, oldest first.</summary>
    public readonly List<string> screens = new List<string>();

    public void LogScreen(string _title)
    {
        screens.Add(_title);
    }
}
