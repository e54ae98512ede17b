/*
 * Loads each achievement's progress from SecurePlayerPrefs on first use, then advances the
 * matching achievements on each report, saves them and forwards a percentage to the SocialManager
 * when it is initialized. Both public methods call Initialize first, so progress is loaded even
 * when they run before Start.
 */
using UnityEngine;

/// <summary>
/// Keeps the player's achievements and their progress on this device, and passes it on to the game service.
/// </summary>
public class AchievementManager : MonoBehaviour
{
    public Achievement[] achievements;

    private bool isInitialized;



    void Start()
    {
        Initialize();
    }

    private void Initialize()
    {
        if (!isInitialized)
        {
            for (int i = 0; i < achievements.Length; i++)
            {
                // Keys follow array order, so reordering the achievements array moves saved
                // progress onto other achievements.
                achievements[i].progress = SecurePlayerPrefs.GetInt("achievement_" + i);
            }
            isInitialized = true;
        }
    }



    // MISC METHODS ============================================================================================
    public void ReportProgress(AchievementType _type, int _amount, string _filter = "")
    {
        Initialize();
        SocialManager social = FindObjectOfType<SocialManager>();

        for (int i = 0; i < achievements.Length; i++)
        {
            Achievement achievement = achievements[i];
            // Skips completed achievements. An achievement with a filter counts only reports with
            // an equal filter; one without a filter counts every report of its type.
            if (achievement.type != _type || achievement.IsComplete() || (!string.IsNullOrEmpty(achievement.filter) && achievement.filter != _filter))
            {
                continue;
            }

            // Cumulative ones add the amount (2 + 3 = 5); others keep the best single report (max
            // of 2 and 3 = 3). The result is then capped at target.
            int progress = achievement.isCumulative ? achievement.progress + _amount : Mathf.Max(achievement.progress, _amount);
            achievement.progress = Mathf.Min(progress, achievement.target);
            SecurePlayerPrefs.SetInt("achievement_" + i, achievement.progress);

            if (social != null && social.IsInitialized() && !string.IsNullOrEmpty(achievement.platformId))
            {
                // Integer percent: 7 of 20 gives 35. Max(1, target) keeps a zero target from
                // dividing by zero.
                social.ReportProgress(achievement.platformId, achievement.progress * 100 / Mathf.Max(1, achievement.target));
            }
        }
        SecurePlayerPrefs.Save();
    }

    public Achievement[] GetAchievements()
    {
        Initialize();
        return achievements;
    }
}
