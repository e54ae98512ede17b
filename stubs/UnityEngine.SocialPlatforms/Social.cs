// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): the calls go
// to the active platform, by default Unity's Local one. The platform is a sign-in and
// achievements service that records what it is told: the screens it was asked to show, the
// scores and the achievement progress reported while signed in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active = new Local();

        public static ILocalUser localUser { get { return Active.localUser; } }

        public static void LoadAchievements(Action<IAchievement[]> _callback) { Active.LoadAchievements(_callback); }
        public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> _callback) { Active.LoadAchievementDescriptions(_callback); }
        public static void ReportProgress(string _id, double _progress, Action<bool> _callback) { Active.ReportProgress(_id, _progress, _callback); }
        public static void ReportScore(long _score, string _board, Action<bool> _callback) { Active.ReportScore(_score, _board, _callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Only the sign-in members are here; Unity's ILocalUser also carries the profile members, such
    /// as userName and id, and the friends list.
    /// </summary>
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> _callback);
    }

    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
        bool completed { get; }
    }

    public interface IAchievementDescription
    {
        string id { get; }
    }

    public interface ILeaderboard
    {
        string id { get; }
    }

    /// <summary>
    /// Unity's ISocialPlatform also has calls to load users and scores and to create leaderboards
    /// and achievements, which this one lacks.
    /// </summary>
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void LoadAchievements(Action<IAchievement[]> _callback);
        void LoadAchievementDescriptions(Action<IAchievementDescription[]> _callback);
        void ReportProgress(string _id, double _progress, Action<bool> _callback);
        void ReportScore(long _score, string _board, Action<bool> _callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    public class Local : ISocialPlatform, ILocalUser
    {
        /// <summary>The player's answer when the sign-in prompt shows.</summary>
        public static bool SignInAccepted = true;

        /// <summary>The service's screens shown ("achievements", "leaderboard"), oldest first.</summary>
        public readonly List<string> screensShown = new List<string>();
        /// <summary>The scores reported, as (leaderboard, score), oldest first.</summary>
        public readonly List<KeyValuePair<string, long>> scores = new List<KeyValuePair<string, long>>();
        /// <summary>The progress of each achievement reported.</summary>
        public readonly Dictionary<string, double> progress = new Dictionary<string, double>();
        public int signInPrompts;

        public bool authenticated { get; private set; }
        public ILocalUser localUser { get { return this; } }

        /// <summary>
        /// Unity's Local platform always signs in and calls back true, but here the result follows
        /// SignInAccepted and each call counts as a prompt.
        /// </summary>
        public void Authenticate(Action<bool> _callback)
        {
            signInPrompts++;
            authenticated = SignInAccepted;
            Debug.Log(GetType().Name + ": Authenticate, " + (authenticated ? "signed in" : "refused"));
            // This call has no null check, so a null callback throws here, while Unity's Local
            // skips a null callback.
            _callback(authenticated);
        }

        public void LoadAchievements(Action<IAchievement[]> _callback)
        {
            _callback(progress.Select(p => (IAchievement)new Achievement(p.Key, p.Value)).ToArray());
        }

        public void LoadAchievementDescriptions(Action<IAchievementDescription[]> _callback)
        {
            _callback(progress.Select(p => (IAchievementDescription)new Achievement(p.Key, p.Value)).ToArray());
        }

        public void ReportProgress(string _id, double _progress, Action<bool> _callback)
        {
            Debug.Log(GetType().Name + ": ReportProgress " + _id + " " + _progress);
            if (authenticated)
            {
                progress[_id] = _progress;
            }
            _callback(authenticated);
        }

        public void ReportScore(long _score, string _board, Action<bool> _callback)
        {
            Debug.Log(GetType().Name + ": ReportScore " + _score + " " + _board);
            if (authenticated)
            {
                scores.Add(new KeyValuePair<string, long>(_board, _score));
            }
            _callback(authenticated);
        }

        public void ShowAchievementsUI()
        {
            Debug.Log(GetType().Name + ": ShowAchievementsUI");
            screensShown.Add("achievements");
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log(GetType().Name + ": ShowLeaderboardUI");
            screensShown.Add("leaderboard");
        }

        class Achievement : IAchievement, IAchievementDescription
        {
            public string id { get; private set; }
            public double percentCompleted { get; private set; }
            public bool completed { get { return percentCompleted >= 100.0; } }

            public Achievement(string _id, double _percent)
            {
                id = _id;
                percentCompleted = _percent;
            }
        }
    }
}
