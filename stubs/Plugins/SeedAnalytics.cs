// Stand-in for the SeedAnalytics plug-in: it records the sessions it is told to start and stop.
public class SeedAnalytics
{
    static readonly SeedAnalytics instance = new SeedAnalytics();

    /// <summary>Whether a session is running.</summary>
    public bool inSession;

    public static SeedAnalytics GetInstance()
    {
        return instance;
    }

    public void StartSession()
    {
        inSession = true;
    }

    public void StopSession()
    {
        inSession = false;
    }
}
