using UnityEngine;

/// <summary>
/// One achievement: what it counts, how much it needs, and how far the player is.
/// </summary>
[System.Serializable]
public class Achievement
{
    public string name;
    public string name_FR;
    public string description;
    public string description_FR;
    public AchievementType type;
    public string filter;
    public int target;
    public bool isCumulative = true;
    public string platformId;

    [HideInInspector]
    public int progress;

    public bool IsComplete()
    {
        return progress >= target;
    }
}
