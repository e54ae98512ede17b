/*
 * Shows one reward at a time on the RewardsScreen overlay and queues any that arrive while one is
 * showing. A mission reward takes its title, text and amounts from the mission's active phase, in
 * French when a LanguageManager reports French and in English otherwise. The other kind carries
 * metal, silica and happiness passed in directly. Claim grants the shown reward, then shows the
 * next queued one or hides the overlay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The popup that hands out a reward: a finished daily mission's, or a survived disaster's.
/// The reward is given when the player takes it (Claim); rewards that come while one shows wait their turn.
/// </summary>
public class RewardsScreenController : MonoBehaviour
{
	// OVERLAY DISPLAYS ========================================================================================
	public Text titleLabel;
	public Text descriptionLabel;
	public Text metalLabel;
	public Text silicaLabel;
	public Text deuteriumLabel;
	public Text premiumLabel;
	public Text happinessLabel;

	// MISC DATA ===============================================================================================
	private class Reward
	{
		public string title;
		public string description;
		public int metal;
		public int silica;
		public int deuterium;
		public int premium;
		public int happiness;
		public Mission mission;
	}

	private Queue<Reward> queue = new Queue<Reward>();
	private Reward activeReward;



	// MISC METHODS ============================================================================================
	public void ShowReward(Mission _mission)
	{
		MissionPhase phase = _mission.GetActivePhase();
		LanguageManager languageManager = FindObjectOfType<LanguageManager>();
		bool french = languageManager != null && languageManager.IsFrench();

		Reward reward = new Reward();
		reward.title = french ? phase.title_FR : phase.title;
		reward.description = french ? phase.description_FR : phase.description;
		reward.metal = phase.metalReward;
		reward.silica = phase.silicaReward;
		reward.deuterium = phase.deuteriumReward;
		reward.premium = phase.premiumReward;
		// Keeping the mission makes Claim pay through Mission.ClaimReward instead of adding these
		// amounts itself; here they are only displayed.
		reward.mission = _mission;
		Queue(reward);
	}

	public void ShowReward(string _title, string _description, int _metal, int _silica, int _happiness)
	{
		Reward reward = new Reward();
		reward.title = _title;
		reward.description = _description;
		reward.metal = _metal;
		reward.silica = _silica;
		reward.happiness = _happiness;
		Queue(reward);
	}

	public void Claim()
	{
		if (activeReward == null)
		{
			return;
		}

		if (activeReward.mission != null)
		{
			activeReward.mission.ClaimReward();
		}
		else
		{
			// Only metal and silica are added here; the happiness amount is only displayed.
			ResourceController resources = FindObjectOfType<ResourceController>();
			resources.ModResource(ResourceType.METAL, activeReward.metal, false);
			resources.ModResource(ResourceType.SILICA, activeReward.silica, false);
		}

		// With activeReward null, the next ShowReward displays at once instead of queueing.
		activeReward = null;
		if (queue.Count > 0)
		{
			Display(queue.Dequeue());
		}
		else
		{
			FindObjectOfType<UIController>().HideOverlay("RewardsScreen");
		}
	}

	private void Queue(Reward _reward)
	{
		// For example, when two rewards arrive together, the first is shown and the second waits
		// in the queue until the first is claimed.
		if (activeReward == null)
		{
			Display(_reward);
		}
		else
		{
			queue.Enqueue(_reward);
		}
	}

	private void Display(Reward _reward)
	{
		activeReward = _reward;
		titleLabel.text = _reward.title;
		descriptionLabel.text = _reward.description;
		// Adding each amount to an empty string turns it into text. A disaster reward shows 0
		// deuterium and 0 premium, and a mission reward shows 0 happiness.
		metalLabel.text = string.Empty + _reward.metal;
		silicaLabel.text = string.Empty + _reward.silica;
		deuteriumLabel.text = string.Empty + _reward.deuterium;
		premiumLabel.text = string.Empty + _reward.premium;
		happinessLabel.text = string.Empty + _reward.happiness;
		FindObjectOfType<UIController>().ShowStateAsOverlay("RewardsScreen");
	}
}
