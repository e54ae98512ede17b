/*
 * Stores the premium balance under one SecurePlayerPrefs key and saves it after every change.
 */
using UnityEngine;

/// <summary>
/// The player's premium currency, kept across bases and sessions.
/// </summary>
public static class PremiumCurrencyController
{
	private const string KEY = "premium_currency";



	// MISC METHODS ============================================================================================
	public static int GetAmount()
	{
		return SecurePlayerPrefs.GetInt(KEY);
	}

	public static void IncreaseAmount(int _amount)
	{
		SecurePlayerPrefs.SetInt(KEY, GetAmount() + _amount);
		SecurePlayerPrefs.Save();
	}

	public static bool SpendAmount(int _amount)
	{
		// When the balance is short, nothing is deducted and false is returned so the caller can
		// offer the store instead.
		if (GetAmount() < _amount)
		{
			return false;
		}

		SecurePlayerPrefs.SetInt(KEY, GetAmount() - _amount);
		SecurePlayerPrefs.Save();
		return true;
	}
}
