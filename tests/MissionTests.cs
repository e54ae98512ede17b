/*
 * Tests missions, the communications view, journal entries, tips and objectives by calling game
 * methods through typed commands and reading the mission manager's inbox and tracked arrays. Inbox
 * slots go null when a mission is accepted or declined and refill once MISSION_RESPAWN_SECONDS
 * have passed through ResolvePassedTime; tracked slots hold accepted missions until the reward is
 * claimed. Tests that check saved state run DataManager.Save and then EnterBase, which relaunches
 * with static state cleared, so what shows afterwards came from the save.
 */
using System;
using UnityEngine;
using Xunit;

public class MissionTests : BaseSceneTest
{
	MissionManager Missions
	{
		get { return Find<MissionManager>(); }
	}

	void EnterBaseWithoutTutorial()
	{
		SecurePlayerPrefs.SetInt("tutorial_finished", 1);
		EnterBase();
	}

	/// <summary>
	/// Opens communications, expands the first inbox row and accepts it through the row; the result
	/// is read from tracked slot 0, so that slot must be empty beforehand.
	/// </summary>
	Mission AcceptFirstMission()
	{
		Run("call CommunicationsViewController.ShowCommunications");
		Run("frames 1");
		Run("call InboxMissionListItem.Toggle");
		Run("call InboxMissionListItem.AcceptMission");
		return Missions.GetTrackedMissions()[0];
	}

	/// <summary>
	/// A collect phase is satisfied by one gathering event carrying the whole amount; every other
	/// type needs one event per unit, so the loop runs _amount times. Any type other than collect,
	/// scan and building upgrade is sent as a rover upgrade.
	/// </summary>
	void Perform(MissionPhase _phase, int _amount)
	{
		for (int i = 0; i < (_phase.type == MissionPhaseType.COLLECT ? 1 : _amount); i++)
		{
			Run(_phase.type == MissionPhaseType.COLLECT ? "call MissionManager.OnResourcesGathered " + _phase.resourceType + " " + _amount
				: _phase.type == MissionPhaseType.SCAN ? "call MissionManager.OnScanPerformed"
				: _phase.type == MissionPhaseType.UPGRADE_BUILDING ? "call MissionManager.OnBuildingUpgradePerformed" : "call MissionManager.OnRoverUpgradePerformed");
		}
	}

	[Fact]
	public void DailyMissionIsAcceptedDoneRewardedAndItsSlotRefills()
	{
		EnterBaseWithoutTutorial();
		Assert.All(Missions.GetInboxMissions(), m => Assert.Equal(MissionState.NEW, m.activeState));
		Assert.Equal(BaseScene.DAILY_MISSIONS, Missions.GetInboxMissions().Length);
		Mission mission = AcceptFirstMission();
		// Accepting leaves the inbox slot null rather than shifting later missions up.
		Assert.Null(Missions.GetInboxMissions()[0]);

		MissionPhase phase = mission.GetActivePhase();
		Perform(phase, phase.targetNum);
		Run("frames 1");
		Assert.Contains("RewardsScreen", Run("show"));
		// Totals are taken just before claiming so each can be checked to grow by exactly the
		// phase's reward.
		ResourceController resources = Find<ResourceController>();
		int metal = resources.GetCurResourceCount(ResourceType.METAL);
		int silica = resources.GetCurResourceCount(ResourceType.SILICA);
		int deuterium = resources.GetCurResourceCount(ResourceType.DEUTERIUM);
		int premium = PremiumCurrencyController.GetAmount();
		Run("call RewardsScreenController.Claim");
		Assert.Equal(metal + phase.metalReward, resources.GetCurResourceCount(ResourceType.METAL));
		Assert.Equal(silica + phase.silicaReward, resources.GetCurResourceCount(ResourceType.SILICA));
		Assert.Equal(deuterium + phase.deuteriumReward, resources.GetCurResourceCount(ResourceType.DEUTERIUM));
		Assert.Equal(premium + phase.premiumReward, PremiumCurrencyController.GetAmount());
		Run("frames 1");
		Assert.Null(Missions.GetTrackedMissions()[0]);

		// One full respawn period brings a new mission into the emptied inbox slot.
		Run("call MissionManager.ResolvePassedTime " + BaseScene.MISSION_RESPAWN_SECONDS);
		Assert.Equal(MissionState.NEW, Missions.GetInboxMissions()[0].activeState);
	}

	/// <summary>A new base with the Command Center that tracks a mission of the type: the first inbox mission is accepted, the last
	/// one of the pool comes in its slot, and the one of the type is accepted too.</summary>
	MissionPhase Track(MissionPhaseType _type)
	{
		EnterWithCommandCenter();
		Missions.AcceptMission(Missions.GetInboxMissions()[0]);
		Run("call MissionManager.ResolvePassedTime " + BaseScene.MISSION_RESPAWN_SECONDS);
		Mission mission = Array.Find(Missions.GetInboxMissions(), m => m.GetActivePhase().type == _type);
		if (mission != null)
		{
			Missions.AcceptMission(mission);
		}
		// If no inbox mission of the type turned up, the one sought is the mission tracked by the
		// first accept; null slots are skipped and the first of the type is taken.
		return Array.Find(Missions.GetTrackedMissions(), m => m != null && m.GetActivePhase().type == _type).GetActivePhase();
	}

	[Fact]
	public void AScanBuildingAndRoverUpgradesAndAMetalHarvestAdvanceTheirTrackedMissions()
	{
		// Each Track call starts over with a new base, so every phase checked belongs to its own
		// round: one scan, one building upgrade, one rover upgrade, and 100 metal from the
		// deployed rover within 31 seconds.
		MissionPhase phase = Track(MissionPhaseType.SCAN);
		Run("press ScanButton");
		Run("touch " + At(79, 64));
		Run("press ConfirmScanButton");
		Assert.Equal(1, phase.curNum);

		phase = Track(MissionPhaseType.UPGRADE_BUILDING);
		Build("HabitatPrefab", 62, 62);
		Run("wait 11");
		Tap(62, 62);
		Run("wait 2");
		Run("call BuildingViewController.ShowUpgrade");
		Run("call UpgradeOverlayController.SoftUpgrade");
		Assert.Equal(1, phase.curNum);

		phase = Track(MissionPhaseType.UPGRADE_ROVER);
		Bay();
		Run("call RoverViewController.Show");
		Run("frames 1");
		Run("call RoverDisplayListItem.TriggerUpgrade");
		Run("call UpgradeOverlayController.SoftUpgrade");
		Assert.Equal(1, phase.curNum);

		phase = Track(MissionPhaseType.COLLECT);
		Bay();
		Deploy(60, 66);
		Run("wait 31");
		Assert.Equal(100, phase.curNum);
	}

	[Fact]
	public void DecliningFreesTheSlotUntilTheCountdownEndsAndFullSlotsKeepTheirMission()
	{
		EnterBaseWithoutTutorial();
		// Slot 1's mission is kept to check later that refilling slot 0 does not replace it.
		Mission kept = Missions.GetInboxMissions()[1];
		Run("call CommunicationsViewController.ShowCommunications");
		Run("frames 1");
		Run("call InboxMissionListItem.Toggle");
		Run("call InboxMissionListItem.DeclineMission");
		Assert.Null(Missions.GetInboxMissions()[0]);
		// Passes only while tracked slot 0 is null: otherwise the whole tracked array, holding at
		// least that mission, is checked to be empty.
		Assert.Empty(Missions.GetTrackedMissions()[0] == null ? new Mission[0] : Missions.GetTrackedMissions());
		Run("frames 1");
		// The declined row shows the refill countdown in its name label.
		Assert.Contains("InboxMissionListItem/nameLabel: 03:59:", Run("show"));

		// Sixty seconds short of the respawn period the slot stays empty; the last 60 seconds fill
		// it.
		Run("call MissionManager.ResolvePassedTime " + (BaseScene.MISSION_RESPAWN_SECONDS - 60));
		Assert.Null(Missions.GetInboxMissions()[0]);
		Run("call MissionManager.ResolvePassedTime 60");
		Assert.NotNull(Missions.GetInboxMissions()[0]);
		Assert.Same(kept, Missions.GetInboxMissions()[1]);
	}

	[Fact]
	public void AMissionAcceptedWithEveryTrackedSlotTakenStaysInTheInbox()
	{
		EnterBaseWithoutTutorial();
		// Accepting every inbox mission directly fills the tracked slots, so the mission that
		// arrives after the respawn stays in the inbox when accepted.
		foreach (Mission mission in Missions.GetInboxMissions())
		{
			Missions.AcceptMission(mission);
		}
		Run("call MissionManager.ResolvePassedTime " + BaseScene.MISSION_RESPAWN_SECONDS);
		Mission late = Missions.GetInboxMissions()[0];
		AcceptFirstMission();
		Assert.Same(late, Missions.GetInboxMissions()[0]);
	}

	[Fact]
	public void AResetGameHandsOutItsMissionsWithoutTheirOldProgress()
	{
		EnterBaseWithoutTutorial();
		// One unit of progress is made before DataManager.Reset; afterwards each mission handed
		// out, tracked or newly in the inbox, must start at 0.
		Perform(AcceptFirstMission().GetActivePhase(), 1);
		Run("call DataManager.Reset");
		foreach (Mission mission in Missions.GetInboxMissions())
		{
			Missions.AcceptMission(mission);
		}
		Run("call MissionManager.ResolvePassedTime " + BaseScene.MISSION_RESPAWN_SECONDS);
		Assert.All(Missions.GetTrackedMissions(), m => Assert.Equal(0, m.GetActivePhase().curNum));
		Assert.Equal(0, Missions.GetInboxMissions()[0].GetActivePhase().curNum);
	}

	[Fact]
	public void OnlyTheAskedEventAdvancesAMissionAndAnUnclaimedRewardSurvivesAReload()
	{
		EnterBaseWithoutTutorial();
		MissionPhase phase = AcceptFirstMission().GetActivePhase();
		// An event for the other resource and, unless the phase is a scan, a scan event must both
		// leave progress at 0.
		Run("call MissionManager.OnResourcesGathered " + (phase.resourceType == ResourceType.SILICA ? "METAL" : "SILICA") + " 500");
		if (phase.type != MissionPhaseType.SCAN)
		{
			Run("call MissionManager.OnScanPerformed");
		}
		Assert.Equal(0, phase.curNum);
		Perform(phase, phase.targetNum);
		Run("frames 1");
		// The phase is finished and saved without claiming, so the rewards screen must show again
		// after the relaunch.
		Run("call DataManager.Save");

		EnterBase();
		Assert.Contains("RewardsScreen", Run("show"));
		Run("call RewardsScreenController.Claim");
		Run("frames 1");
		Assert.Null(Missions.GetTrackedMissions()[0]);
	}

	[Fact]
	public void CommunicationsTabsSwitchRowsExpandAndTheBadgeCounts()
	{
		EnterBaseWithoutTutorial();
		CommunicationsViewController comms = Find<CommunicationsViewController>();
		Run("call JournalManager.UnlockEntry 0");
		Run("frames 1");
		// The badge reads one more than the daily missions once a journal entry unlocks, and 0
		// after the inbox rows have been opened.
		Assert.Equal(BaseScene.DAILY_MISSIONS + 1, int.Parse(Find<MissionCountDisplay>().countDisplay.text));

		Run("call CommunicationsViewController.ShowCommunications");
		Run("frames 1");
		Assert.True(comms.tabs[0].activeSelf);
		Assert.Equal("TabActive", comms.inboxTab.sprite.name);
		// Expanding a row leaves it as the only row, at y = -10; toggling again brings back one
		// row per daily mission.
		Run("call InboxMissionListItem.Toggle");
		Assert.Single(FindAll<InboxMissionListItem>());
		Assert.Equal(-10f, Find<InboxMissionListItem>().GetComponent<RectTransform>().anchoredPosition.y);
		Run("call InboxMissionListItem.Toggle");
		Assert.Equal(BaseScene.DAILY_MISSIONS, FindAll<InboxMissionListItem>().Length);
		Run("frames 1");
		Assert.Equal("0", Find<MissionCountDisplay>().countDisplay.text);

		// Tab 2 shows the bio list and its detail title, tab 3 one display item per achievement.
		Run("call CommunicationsViewController.SetTab 2");
		Run("frames 2");
		Assert.False(comms.tabs[0].activeSelf);
		Assert.True(comms.tabs[2].activeSelf);
		Assert.Equal("TabIdle", comms.inboxTab.sprite.name);
		Run("call BioListDisplayItem.ToggleSelected");
		Assert.Equal("Mission Control", comms.bioTitleLabel.text);
		Run("call CommunicationsViewController.SetTab 3");
		Assert.Equal(Find<AchievementManager>().achievements.Length, FindAll<AchievementDisplayItemController>().Length);
		Run("call CommunicationsViewController.HideCommunications");
		Run("frames 2");
		Assert.DoesNotContain("CommunicationsView", Run("show"));
	}

	[Fact]
	public void JournalEntryUnlocksUnreadIsReadAndStaysRead()
	{
		EnterBaseWithoutTutorial();
		JournalManager journal = Find<JournalManager>();
		Assert.Equal(0, journal.GetNumUnlocked());
		Run("call JournalManager.UnlockEntry 0");
		// The unlock toast and the detail title number the entry from 1, while the entry index is
		// 0; opening tab 1 marks it read.
		Assert.Contains("titleLabel: Journal 1: Landfall unlocked", Run("show"));
		Assert.Equal(1, journal.GetNumUnread());

		Run("call CommunicationsViewController.ShowCommunications");
		Run("frames 1");
		Run("call CommunicationsViewController.SetTab 1");
		Run("frames 1");
		Assert.Equal("#1", Find<JournalListDisplayItem>().nameLabel.text);
		Assert.Equal("Entry #1 - Landfall", Find<CommunicationsViewController>().journalDetailTitleLabel.text);
		Assert.Equal(JournalState.READ, journal.entries[0].state);
		Run("call JournalManager.UnlockEntry 1");
		Run("call JournalManager.UnlockEntry 9");
		Run("call DataManager.Save");

		EnterBase();
		journal = Find<JournalManager>();
		// After the relaunch, entry 0 stays read, entry 1 is unlocked but unread, and entry 2 is
		// still locked.
		Assert.Equal(new[] { JournalState.READ, JournalState.UNREAD, JournalState.LOCKED }, Array.ConvertAll(journal.entries, e => e.state));
	}

	[Fact]
	public void TipPlaysOncePerIntervalUnlessForcedAndItsTimerPersists()
	{
		EnterBaseWithoutTutorial();
		DialogueController dialogue = Find<DialogueController>();
		// With true the tip plays only once per interval, while false forces it; the interval's
		// timer survives the save and relaunch until SECONDS_BETWEEN_TIPS pass through
		// ResolvePassedTime.
		Run("call TipManager.ShowTip LOW_POWER true");
		Assert.Equal("Power is low. Build more solar panels.", dialogue.lineLabel.text);
		Run("call DialogueController.NextLine");
		Run("call TipManager.ShowTip LOW_POWER true");
		Assert.False(dialogue.IsConversationRunning());
		Run("call TipManager.ShowTip LOW_POWER false");
		Assert.True(dialogue.IsConversationRunning());
		Run("call DialogueController.NextLine");
		Run("call DataManager.Save");

		EnterBase();
		Run("call TipManager.ShowTip LOW_POWER true");
		Assert.False(Find<DialogueController>().IsConversationRunning());
		Run("call TipManager.ResolvePassedTime " + BaseScene.SECONDS_BETWEEN_TIPS);
		Run("call TipManager.ShowTip LOW_POWER true");
		Assert.True(Find<DialogueController>().IsConversationRunning());
	}

	[Fact]
	public void ObjectivesListTrackedMissionsWhenExpanded()
	{
		EnterBaseWithoutTutorial();
		ObjectiveOverlayController objectives = Find<ObjectiveOverlayController>();
		MissionPhase phase = AcceptFirstMission().GetActivePhase();
		Run("call CommunicationsViewController.HideCommunications");
		Run("call ObjectiveOverlayController.Toggle");
		Run("frames 1");
		// Expanded, the first line reads the phase description, a space and progress over target,
		// such as "0/5" for a target of 5; the second display stays hidden.
		Assert.Equal(phase.description + " 0/" + phase.targetNum, objectives.missionLabels[0].text);
		Assert.True(objectives.missionDisplays[0].activeSelf);
		Assert.False(objectives.missionDisplays[1].activeSelf);
		// Toggling again collapses the overlay, and the story display is then hidden.
		Run("call ObjectiveOverlayController.Toggle");
		Assert.False(objectives.storyDisplay.activeSelf);
	}

	/// <summary>
	/// Returns every loaded object of the type, where Find returns just one.
	/// </summary>
	T[] FindAll<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectsOfType<T>();
	}

	[Fact]
	public void JournalDataSavesToBytesThatLoadBack()
	{
		// Reads Journals.xml from the test's output folder, adds entry 0, and checks that the
		// bytes from Save load back with the same entry count and the same title at index 1.
		JournalXMLLoader journals = JournalXMLLoader.Load(System.IO.File.ReadAllBytes(System.IO.Path.Combine(AppContext.BaseDirectory, "Data", "Journals.xml")));
		journals.AddEntry(0);
		JournalXMLLoader loaded = JournalXMLLoader.Load(journals.Save());
		Assert.Equal(journals.data.Length, loaded.data.Length);
		Assert.Equal(journals.data[1].title, loaded.data[1].title);
	}
}
