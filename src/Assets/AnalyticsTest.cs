/*
 * Sends a custom analytics event named gameOver that carries fixed potion and coin counts whenever
 * OnGameOver is called.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class AnalyticsTest : MonoBehaviour
{
    public void OnGameOver()
    {
        int playerPotions = 5;
        int playerMoney = 100;

        Analytics.CustomEvent("gameOver", new Dictionary<string, object>
        {
            { "potions", playerPotions },
            {"coins", playerMoney }
        });
    }
}
