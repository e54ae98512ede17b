using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

/// <summary>
/// This class will manage our Google Play Games Social interface. It will also handle sync operations with the native client.
/// </summary>
public class SocialManager : MonoBehaviour
{
    /// <summary>
    /// String ID, not needed in debug mode
    /// </summary>
    public string androidLeaderboard;
    /// <summary>
    /// String ID, not needed in debug mode
    /// </summary>
    public string iosLeaderboard;

    private IAchievement[] achievements;
    private IAchievementDescription[] achievementDescripts;

    /// <summary>
    /// Static, so it survives scene loads: only the first instance to start sets up Play Games and
    /// is kept alive.
    /// </summary>
    private static bool exists;

    /// <summary>
    /// Start this instance. Will call initialize Google Play Serices but won't start importing data yet.
    /// </summary>
    void Start()
    {
        if (!exists)
        {
            DontDestroyOnLoad(gameObject);

            //Initialize the Google Play Services platform with the default configuration.
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();

            // InitializeInstance has to come before Activate; Activate makes Play Games the active
            // Social platform, so every Social call below goes to it.
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();

            Authenticate();
            // Sign-in is asynchronous, so this flag is set before the result arrives.
            exists = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// A function to manually request platform sign-in.
    /// </summary>
    public void Authenticate()
    {
        // Skips the sign-in flow when already signed in, so repeated calls do not prompt again.
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate(OnAuthenticationFinished);
        }
    }

    /// <summary>
    /// Callback for when platform sign-in finishes.
    /// </summary>
    /// <param name="_succeeded">Bool telling us whether or not sign-in was a success.</param>
    void OnAuthenticationFinished(bool _succeeded)
    {
        // On failure nothing is loaded and purchasing stays uninitialized until a later
        // Authenticate call succeeds.
        if (_succeeded)
        {
            //Initialize achievement data if not already done.
            Social.LoadAchievements(OnAchievementsLoaded);
            // Both loads finish asynchronously; until their callbacks run, GetAchievements and
            // GetAchievementDescriptions return null.
            Social.LoadAchievementDescriptions(OnAchievementDescriptionsLoaded);

            //Done here to make sure PlayGames is initialized
            //before making calls to it.
            FindObjectOfType<PelbeBexIAP>().InitializePurchasing();
        }
    }

    /// <summary>
    /// Shows the leaderboard or prompts for authentication if not active.
    /// </summary>
    public void DisplayLeaderboard()
    {
        if (Social.localUser.authenticated)
        {
            Social.ShowLeaderboardUI();
        }
        else
        {
            // Only starts sign-in; the leaderboard is not opened afterwards, so the caller must
            // ask again.
            Authenticate();
        }
    }

    /// <summary>
    /// Shows the achievements window via Google Play Games.
    /// </summary>
    public void ShowAchievements()
    {
        //Check if we are authenticated first
        if (Social.localUser.authenticated)
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            // Only starts sign-in; the achievements window is not opened afterwards.
            Authenticate();
        }
    }

    /// <summary>
    /// Determines whether this social manager is initialized.
    /// </summary>
    /// <returns><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</returns>
    public bool IsInitialized()
    {
        //Could return other stuff, but for now this satisfies.
        return Social.localUser.authenticated;
    }

    /// <summary>
    /// Callback when achievements are loaded from Google Play. 
    /// </summary>
    /// <param name="_achievements">Array of loaded achievements.</param>
    void OnAchievementsLoaded(IAchievement[] _achievements)
    {
        achievements = _achievements;
    }

    /// <summary>
    /// Callback to save achievement descriptions.
    /// </summary>
    /// <param name="_descriptions">Achievement descriptions.</param>
    void OnAchievementDescriptionsLoaded(IAchievementDescription[] _descriptions)
    {
        achievementDescripts = _descriptions;
    }

    /// <summary>
    /// Gets the current set of achievements.
    /// </summary>
    /// <returns>The achievements.</returns>
    public IAchievement[] GetAchievements()
    {
        return achievements;
    }

    /// <summary>
    /// Gets the current set of achievement descriptions.
    /// </summary>
    /// <returns>The achievement descriptions.</returns>
    public IAchievementDescription[] GetAchievementDescriptions()
    {
        return achievementDescripts;
    }

    /// <summary>
    /// Submits the score to Google Play.
    /// </summary>
    /// <param name="_newScore">New score.</param>
    public void SubmitScore(int _newScore)
    {
        // Always reports to androidLeaderboard; the outcome is only logged.
        Social.ReportScore(_newScore, androidLeaderboard, OnScoreSubmitted);
    }

    /// <summary>
    /// Callback for when a score is submitted.
    /// </summary>
    /// <param name="_success">If set to <c>true</c> successful.</param>
    void OnScoreSubmitted(bool _success)
    {
        Debug.Log("Success? " + _success);
    }

    /// <summary>
    /// Reports the progress of a particular step-based achievement.
    /// </summary>
    /// <param name="_id">ID.</param>
    /// <param name="_progress">Progress.</param>
    public void ReportProgress(string _id, int _progress)
    {
        // Progress is passed through unchanged; the callback ignores success or failure.
        Social.ReportProgress(_id, _progress, OnProgressReported);
    }

    /// <summary>
    /// Callback for when progress is reported.
    /// </summary>
    /// <param name="_success">If set to <c>true</c> success.</param>
    void OnProgressReported(bool _success)
    {
    }
}
