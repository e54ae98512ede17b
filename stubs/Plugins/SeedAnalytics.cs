// Stand-in for the SeedAnalytics plug-in: it records when the play sessions start and stop.
using System.Collections.Generic;

public class SeedAnalytics
{
    static readonly SeedAnalytics instance = new SeedAnalytics();

    /// <summary>Whether a session is open.</summary>
    public bool sessionActive;
    /// <summary>"start" and "stop" for each session opened or closed, oldest first.</summary>
    public readonly List<string> sessionEvents = new List<string>();

    public static SeedAnalytics GetInstance()
    {
        return instance;
    }

    public void StartSession()
    {
        UnityEngine.Debug.Log("SeedAnalytics: StartSession");
        if (!sessionActive)
        {
            sessionActive = true;
            sessionEvents.Add("start");
        }
    }

    public void StopSession()
    {
        UnityEngine.Debug.Log("SeedAnalytics: StopSession");
        if (sessionActive)
        {
            sessionActive = false;
            sessionEvents.Add("stop");
        }
    }
}
