/*
 * Opens the platform leaderboard UI through Unity's Social API when ShowLeaderboard is called.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class LeaderboardManager : MonoBehaviour
{
	public LeaderboardManager ()
	{
	}
	
	public void Awake ()
	{
	}

	public void PostScore()
	{
	}
	
	public void ShowLeaderboard()
	{
		Social.ShowLeaderboardUI();
	}
}
