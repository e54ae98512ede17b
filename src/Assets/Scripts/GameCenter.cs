/*
 * Holds inspector-set log-in and send-score labels, a default high score, leaderboard name and ID,
 * and a static leaderboard.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class GameCenter : MonoBehaviour {

    private static ILeaderboard m_Leaderboard;

    public Text buttonLogInText;
    public Text buttonSendScoreText;

    public int highScoreInt = 1000;

    public string leaderboardName = "PelbeBexLeaderboard";
    public string leaderboardID = "com.dravavo.pelbebex";
}
