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
	/// <summary>When set, only reports with this detail (a building's prefab name) count.</summary>
	public string filter;
	public int target;
	/// <summary>Reports add up when true; otherwise the highest reported value counts (a level reached).</summary>
	public bool isCumulative = true;
	public string platformId;

	[HideInInspector]
	public int progress;

	public bool IsComplete()
	{
		return progress >= target;
	}
}
