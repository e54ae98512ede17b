/*
 * Loads daily missions from XML into a pool of multi-phase missions, deals random ones into a
 * fixed number of inbox slots, and moves accepted ones into tracked slots. Game events reach
 * tracked missions through the On... handlers, which advance the active phase's count and mark the
 * mission COMPLETE once it reaches its target. Update then shows the reward screen and, after the
 * reward is claimed, clears the tracked slot. A per-slot timer refills an emptied inbox slot after
 * secondsToRespawn. Initialize must run before Save, Load or the event handlers, since it builds
 * the slot arrays and the pool.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Xml.Serialization;

#region Phase Group
public class MissionPhaseGroup
{
	public string name;
	[XmlArrayAttribute("Phases")]
	[XmlArrayItemAttribute("MissionPhase")]
	public MissionPhase[] phases;

	/// <summary>
	/// The parameterless constructor lets XmlSerializer create groups, and by default a group holds
	/// one empty phase.
	/// </summary>
	public MissionPhaseGroup()
	{
		phases = new MissionPhase[1];
		phases[0] = new MissionPhase();
	}
}
#endregion //Phase Group

#region Phase
/// <summary>
/// One step of a mission: a goal of a given type with a target count, running progress and the
/// rewards paid when it is claimed.
/// </summary>
public class MissionPhase
{
	public string title;
	public string title_FR;
	public string description;
	public string description_FR;
	public MissionPhaseType type;
	public ResourceType resourceType;
	public int targetNum;
	/// <summary>
	/// Progress counter compared against targetNum; reaching or passing the target completes the
	/// phase.
	/// </summary>
	public int curNum;
	public int metalReward;
	public int silicaReward;
	public int deuteriumReward;
	public int premiumReward;

	public MissionPhase()
	{
	}

	/// <summary>
	/// Progress always starts at zero here, and resourceType only matters for COLLECT phases, where
	/// it filters which gathered resource counts.
	/// </summary>
	public MissionPhase(string _title, string _titleFR, string _description, string _descriptionFR, MissionPhaseType _type, int _targetAmount,
		int _metalReward, int _silicaReward, int _deuteriumReward, int _premiumReward, ResourceType _resourceType = ResourceType.NONE)
	{
		title = _title;
		title_FR = _titleFR;
		description = _description;
		description_FR = _descriptionFR;
		type = _type;
		targetNum = _targetAmount;
		curNum = 0;

		metalReward = _metalReward;
		silicaReward = _silicaReward;
		deuteriumReward = _deuteriumReward;
		premiumReward = _premiumReward;
		resourceType = _resourceType;
	}

	/// <summary>
	/// Calls all four grants even when an amount is zero: the three resources go through the given
	/// controller and the premium amount goes through the static controller.
	/// </summary>
	public void AwardReward(ResourceController _controller)
	{
		_controller.ModResource(ResourceType.METAL, metalReward, false);
		_controller.ModResource(ResourceType.SILICA, silicaReward, false);
		_controller.ModResource(ResourceType.DEUTERIUM, deuteriumReward, false);
		PremiumCurrencyController.IncreaseAmount(premiumReward);
	}

	public string GetProgressString()
	{
		// curNum 3 with targetNum 10 gives "3/10"; progress can overshoot, giving for example
		// "12/10".
		return string.Empty + curNum + "/" + targetNum;
	}

	/// <summary>
	/// The field order here is the save format and must match Load exactly, with enums stored as
	/// ints; BinaryWriter throws on a null string, so all four text fields need values before
	/// saving.
	/// </summary>
	public void Save(BinaryWriter _writer)
	{
		_writer.Write(title);
		_writer.Write(title_FR);
		_writer.Write(description);
		_writer.Write(description_FR);
		_writer.Write((int)type);
		_writer.Write((int)resourceType);
		_writer.Write(targetNum);
		_writer.Write(curNum);
		_writer.Write(metalReward);
		_writer.Write(silicaReward);
		_writer.Write(deuteriumReward);
		_writer.Write(premiumReward);
	}

	/// <summary>
	/// Reads the fields back in the order Save wrote them, casting the raw ints back to their
	/// enums.
	/// </summary>
	public static MissionPhase Load(BinaryReader _reader)
	{
		MissionPhase phase = new MissionPhase();

		phase.title = _reader.ReadString();
		phase.title_FR = _reader.ReadString();
		phase.description = _reader.ReadString();
		phase.description_FR = _reader.ReadString();
		phase.type = (MissionPhaseType)_reader.ReadInt32();
		phase.resourceType = (ResourceType)_reader.ReadInt32();
		phase.targetNum = _reader.ReadInt32();
		phase.curNum = _reader.ReadInt32();
		phase.metalReward = _reader.ReadInt32();
		phase.silicaReward = _reader.ReadInt32();
		phase.deuteriumReward = _reader.ReadInt32();
		phase.premiumReward = _reader.ReadInt32();

		return phase;
	}
}
#endregion

#region Mission
/// <summary>
/// An ordered list of phases with one active phase index, plus the lifecycle state that
/// MissionManager and the reward screen both read and change.
/// </summary>
public class Mission
{
	public List<MissionPhase> phases;
	public MissionState activeState;

	/// <summary>
	/// Can point past the end of the list, in which case GetActivePhase returns null and events and
	/// claims are ignored.
	/// </summary>
	private int curPhase;

	public Mission()
	{
		curPhase = 0;
		phases = new List<MissionPhase>();
	}

	public void AddPhase(MissionPhase _phase)
	{
		phases.Add(_phase);
	}

	public MissionPhase GetActivePhase()
	{
		return curPhase < phases.Count ? phases[curPhase] : null;
	}

	public int GetActivePhaseIndex()
	{
		return curPhase;
	}

	public void ChooseRandomPhase()
	{
		// Integer Random.Range excludes its upper bound, so three phases give 0 to 2, and no
		// phases gives 0.
		curPhase = Random.Range(0, phases.Count);
	}

	public void OnMissionEventPerformed(MissionPhaseType _type, int _amount, ResourceType _resourceType = ResourceType.NONE)
	{
		// Events are ignored when the amount is zero or negative, when there is no active phase,
		// or when the event type differs from the phase type.
		if (_amount > 0 && curPhase < phases.Count && phases[curPhase].type == _type)
		{
			// For COLLECT the resource must also match: a METAL phase at 450/500 that gets COLLECT
			// 80 METAL reaches 530 and becomes COMPLETE, while 80 SILICA is ignored. Other phase
			// types ignore the resource argument.
			if (_type != MissionPhaseType.COLLECT || (_type == MissionPhaseType.COLLECT && phases[curPhase].resourceType == _resourceType))
			{
				phases[curPhase].curNum += _amount;
				// Completion does not advance curPhase, so further matching events keep adding to
				// the same phase.
				if (phases[curPhase].curNum >= phases[curPhase].targetNum)
				{
					activeState = MissionState.COMPLETE;
				}
			}
		}
	}

	public void ClaimReward()
	{
		// Pays out only after the active phase has reached its target; otherwise nothing changes.
		if (curPhase < phases.Count && phases[curPhase].curNum >= phases[curPhase].targetNum)
		{
			phases[curPhase].AwardReward(UnityEngine.Object.FindObjectOfType<ResourceController>());
			// FINISHED is the state MissionManager.Update looks for before dropping the mission
			// from its tracked slot.
			activeState = MissionState.FINISHED;
			UnityEngine.Object.FindObjectOfType<AchievementManager>().ReportProgress(AchievementType.COMPLETE_MISSION, 1, string.Empty);
		}
	}

	/// <summary>
	/// Writes the state, the active index, the phase count and then each phase; Load reads them in
	/// this same order.
	/// </summary>
	public void Save(BinaryWriter _writer)
	{
		_writer.Write((int)activeState);
		_writer.Write(curPhase);
		_writer.Write(phases.Count);
		for (int phase = 0; phase < phases.Count; ++phase)
		{
			phases[phase].Save(_writer);
		}
	}

	public static Mission Load(BinaryReader _reader)
	{
		Mission mission = new Mission();

		mission.activeState = (MissionState)_reader.ReadInt32();
		// A mission saved while its reward screen was pending comes back as COMPLETE, so Update
		// shows the reward again.
		mission.activeState = mission.activeState == MissionState.WAIT_FOR_REWARD ? MissionState.COMPLETE : mission.activeState;
		mission.curPhase = _reader.ReadInt32();
		int numPhases = _reader.ReadInt32();
		mission.phases = new List<MissionPhase>();
		for (int phase = 0; phase < numPhases; ++phase)
		{
			mission.phases.Add(MissionPhase.Load(_reader));
		}

		return mission;
	}
}
#endregion

#region Mission Manager
public class MissionManager : MonoBehaviour, IDataHandler, IPersistentSystem
{
	public TextAsset missionXML;
	public int numDailyMissions;
	public float secondsToRespawn;

	/// <summary>
	/// The inbox, tracked and timer arrays are each numDailyMissions long; Update, Save and Load
	/// handle slot i of all three together.
	/// </summary>
	private Mission[] inboxMissions;
	private Mission[] trackedMissions;
	/// <summary>
	/// Holds one Mission per XML group, in group order, while validMissionIndices holds the pool
	/// indices that have not yet been dealt.
	/// </summary>
	private List<Mission> missionPool;
	private List<int> validMissionIndices;
	/// <summary>
	/// A value of -1 means the inbox slot is not waiting for a refill; 0 or more counts the seconds
	/// since the slot was emptied.
	/// </summary>
	private float[] missionTimers;
	private RewardsScreenController rewardsScreen;
	private bool isInitialized = false;

	// Use this for initialization
	void Start ()
	{
		Initialize ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Loop through each index
		for (int index = 0; index < numDailyMissions; ++index)
		{
			// Check if we're looking to respawn
			if (missionTimers[index] >= 0)
			{
				// Increment timer
				missionTimers[index] += Time.deltaTime;

				// Check if we respawn
				if (missionTimers[index] >= secondsToRespawn)
				{
					GenerateNewDailyMission(index);
					// Set to -1 even when the pool had nothing left, so the slot stays empty and
					// the countdown stops instead of retrying every frame.
					missionTimers[index] = -1;
				}
			}

			// Check if any tracked missions are complete
			if (trackedMissions[index] != null)
			{
				// A completed mission waits here until a reward screen exists; OnLevelLoaded finds
				// the screen again after each scene load.
				if (trackedMissions[index].activeState == MissionState.COMPLETE && rewardsScreen != null)
				{
					if (GoogleAnalyticsV4.instance != null)
					{
						if (GoogleAnalyticsV4.instance != null)
						{
							GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
								.SetEventCategory("Daily Mission")
								.SetEventAction("Completed")
								.SetEventLabel(trackedMissions[index].GetActivePhase().title));
						}
					}
					rewardsScreen.ShowReward(trackedMissions[index]);
					// WAIT_FOR_REWARD stops the screen from being shown again on every frame;
					// ClaimReward later moves the mission to FINISHED.
					trackedMissions[index].activeState = MissionState.WAIT_FOR_REWARD;
				}
				else if (trackedMissions[index].activeState == MissionState.FINISHED)
				{
					// Frees the tracked slot so AcceptMission can fill it.
					trackedMissions[index] = null;
				}
			}
		}
	}

	private void OnLevelLoaded(Scene _scene, LoadSceneMode _mode)
	{
		rewardsScreen = FindObjectOfType<RewardsScreenController>();
	}

	private void OnDestroy()
	{
		if (isInitialized)
		{
			// Unsubscribes only when Initialize has subscribed, keeping the += and -= paired.
			SceneManager.sceneLoaded -= OnLevelLoaded;
		}
	}

	private void Initialize()
	{
		if (!isInitialized)
		{
			SceneManager.sceneLoaded += OnLevelLoaded;
			MissionXMLLoader data = null;
			// When a save file exists, the mission XML comes from Utility.LoadXMLBytesFromUpdate;
			// otherwise it comes from the bytes of the missionXML asset.
			if (File.Exists(Application.persistentDataPath + "/data.save"))
			{
				data = MissionXMLLoader.Load(Utility.LoadXMLBytesFromUpdate(4));
			}
			else
			{
				data = MissionXMLLoader.Load(missionXML.bytes);
			}

			inboxMissions = new Mission[numDailyMissions];
			trackedMissions = new Mission[numDailyMissions];
			missionTimers = new float[numDailyMissions];
			missionPool = new List<Mission>();
			validMissionIndices = new List<int>();

			Mission mission = null;
			// Each group becomes one mission built from the loaded phase objects, and m serves as
			// both its pool index and its valid index.
			for (int m = 0; m < data.groups.Length; ++m)
			{
				mission = new Mission();
				for (int p = 0; p < data.groups[m].phases.Length; ++p)
				{
					mission.AddPhase(data.groups[m].phases[p]);
				}
				missionPool.Add(mission);
				validMissionIndices.Add(m);
			}

			rewardsScreen = FindObjectOfType<RewardsScreenController>();
			isInitialized = true;
		}
	}

	public float GetMissionTimer(int _index)
	{
		// Returns the seconds left until a refill: secondsToRespawn 3600 with a timer of 600 gives
		// 3000. When the slot is not counting (timer -1), the result is one more than
		// secondsToRespawn.
		return secondsToRespawn - missionTimers[_index];
	}

	// Update each daily mission to indicate it has been seen
	public void MarkMissionsAsRead()
	{
		for (int index = 0; index < inboxMissions.Length; ++index)
		{
			if (inboxMissions[index] != null && inboxMissions[index].activeState == MissionState.NEW)
			{
				inboxMissions[index].activeState = MissionState.RECEIVED;
			}
		}
	}

	// Count the number of new missions to look at
	public int GetNewMissions()
	{
		int newMissions = 0;
		for (int index = 0; index < inboxMissions.Length; ++index)
		{
			if (inboxMissions[index] != null && inboxMissions[index].activeState == MissionState.NEW)
			{
				++newMissions;
			}
		}
		return newMissions;
	}

	public void AddMissionToInbox(Mission _mission)
	{
		// The state is set to NEW even when every inbox slot is full, and in that case the mission
		// is not stored anywhere.
		_mission.activeState = MissionState.NEW;
		// Put the mission in the inbox
		for (int mission = 0; mission < inboxMissions.Length; ++mission)
		{
			if (inboxMissions[mission] == null)
			{
				inboxMissions[mission] = _mission;
				break;
			}
		}
	}

	public void AcceptMission(Mission _mission)
	{
		// Keep the mission in the inbox while every tracked slot is taken
		if (System.Array.IndexOf(trackedMissions, null) < 0)
		{
			return;
		}
		// Remove the mission from the inbox
		for (int mission = 0; mission < inboxMissions.Length; ++mission)
		{
			if (inboxMissions[mission] == _mission)
			{
				inboxMissions[mission] = null;
				// Emptying the inbox slot starts its respawn countdown from 0.
				missionTimers[mission] = 0;
				break;
			}
		}
		// Add the mission as a tracked mission
		for (int mission = 0; mission < trackedMissions.Length; ++mission)
		{
			if (trackedMissions[mission] == null)
			{
				// Fills the first free tracked slot, which need not share an index with the inbox
				// slot the mission came from; the mission is added even if it was not found in the
				// inbox.
				trackedMissions[mission] = _mission;
				if (GoogleAnalyticsV4.instance != null)
				{
					if (GoogleAnalyticsV4.instance != null)
					{
						GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
							.SetEventCategory("Daily Mission")
							.SetEventAction("Accepted")
							.SetEventLabel(trackedMissions[mission].GetActivePhase().title));
					}
				}
				break;
			}
		}
	}

	public void DeclineMission(Mission _mission)
	{
		// Remove the mission from the inbox
		for (int mission = 0; mission < inboxMissions.Length; ++mission)
		{
			if (inboxMissions[mission] == _mission)
			{
				if (GoogleAnalyticsV4.instance != null)
				{
					if (GoogleAnalyticsV4.instance != null)
					{
						GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
							.SetEventCategory("Daily Mission")
							.SetEventAction("Declined")
							.SetEventLabel(inboxMissions[mission].GetActivePhase().title));
					}
				}
				inboxMissions[mission] = null;
				// The declined mission's pool index is not returned to validMissionIndices, so it
				// is not offered again until Reset.
				missionTimers[mission] = 0;
				break;
			}
		}
	}

	/// <summary>
	/// Used for a fresh start: builds the state if needed and deals a mission into every inbox
	/// slot, overwriting whatever those slots held.
	/// </summary>
	public void InitializeValues()
	{
		Initialize();
		for (int mission = 0; mission < numDailyMissions; ++mission)
		{
			GenerateNewDailyMission(mission);
		}
	}
	
	// Update event performed on missions
	public void OnResourcesGathered(ResourceType _type, int _amount)
	{
		// Only this handler checks that Initialize has run; the other handlers index
		// trackedMissions directly.
		if (trackedMissions != null)
		{
			for (int mission = 0; mission < trackedMissions.Length; ++mission)
			{
				if (trackedMissions[mission] != null)
				{
					trackedMissions[mission].OnMissionEventPerformed(MissionPhaseType.COLLECT, _amount, _type);
				}
			}
		}
	}

	public void OnScanPerformed()
	{
		for (int mission = 0; mission < trackedMissions.Length; ++mission)
		{
			if (trackedMissions[mission] != null)
			{
				trackedMissions[mission].OnMissionEventPerformed(MissionPhaseType.SCAN, 1);
			}
		}
	}

	public void OnBuildingUpgradePerformed()
	{
		for (int mission = 0; mission < trackedMissions.Length; ++mission)
		{
			if (trackedMissions[mission] != null)
			{
				trackedMissions[mission].OnMissionEventPerformed(MissionPhaseType.UPGRADE_BUILDING, 1);
			}
		}
	}

	public void OnRoverUpgradePerformed()
	{
		for (int mission = 0; mission < trackedMissions.Length; ++mission)
		{
			if (trackedMissions[mission] != null)
			{
				trackedMissions[mission].OnMissionEventPerformed(MissionPhaseType.UPGRADE_ROVER, 1);
			}
		}
	}

	#region Save/Load
	/// <summary>
	/// For each slot it writes a flag and the inbox mission, then a flag and the tracked mission,
	/// then the timer float; Load reads the same sequence.
	/// </summary>
	public void Save(BinaryWriter _writer)
	{
		for (int mission = 0; mission < numDailyMissions; ++mission)
		{
			if (inboxMissions[mission] == null)
			{
				_writer.Write(false);
			}
			else
			{
				_writer.Write(true);
				inboxMissions[mission].Save(_writer);
			}

			if (trackedMissions[mission] == null)
			{
				_writer.Write(false);
			}
			else
			{
				_writer.Write(true);
				trackedMissions[mission].Save(_writer);
			}

			_writer.Write(missionTimers[mission]);
		}
	}

	public void Load(BinaryReader _reader)
	{
		// Initialize runs first so the arrays and pool exist. The loop count comes from
		// numDailyMissions, so it must equal the value used when saving, or the stream is misread.
		Initialize();
		// Loop through all missions
		for (int mission = 0; mission < inboxMissions.Length; ++mission)
		{
			// Check for any inbox missions
			bool exists = _reader.ReadBoolean();
			if (exists)
			{
				// Load and assign the mission
				inboxMissions[mission] = Mission.Load(_reader);

				// Update the pool
				if (inboxMissions[mission].phases.Count > 0)
				{
					for (int i = 0; i < missionPool.Count; ++i)
					{
						// Loaded missions are new objects, so they are matched to the pool by the
						// description of their first phase. The matching pool index is then
						// removed so generation will not deal a duplicate; List.Remove works by
						// value and does nothing if the index is already gone.
						if (missionPool[i].phases[0].description == inboxMissions[mission].phases[0].description)
						{
							validMissionIndices.Remove(i);
						}
					}
				}
			}

			// Check for any tracked missions
			exists = _reader.ReadBoolean();
			if (exists)
			{
				// Load and assign the mission
				trackedMissions[mission] = Mission.Load(_reader);

				// Update the pool
				for (int i = 0; i < missionPool.Count; ++i)
				{
					if (missionPool[i].phases[0].description == trackedMissions[mission].phases[0].description)
					{
						validMissionIndices.Remove(i);
					}
				}
			}

			missionTimers[mission] = _reader.ReadSingle();
		}
	}

	/// <summary>
	/// Keeps the pool but clears the inbox, tracked missions and timers, makes every pool index
	/// available again, and deals a fresh mission into each slot.
	/// </summary>
	public void Reset()
	{
		inboxMissions = new Mission[numDailyMissions];
		trackedMissions = new Mission[numDailyMissions];
		missionTimers = new float[numDailyMissions];
		validMissionIndices = new List<int>();

		for (int m = 0; m < missionPool.Count; ++m)
		{
			validMissionIndices.Add(m);
		}

		for (int mission = 0; mission < numDailyMissions; ++mission)
		{
			GenerateNewDailyMission(mission);
		}
	}
	#endregion

	public Mission[] GetInboxMissions()
	{
		return inboxMissions;
	}

	public Mission[] GetTrackedMissions()
	{
		return trackedMissions;
	}

	/// <summary>
	/// Picks a random index from the remaining valid ones and removes it, so that mission is not
	/// dealt again until Reset. The pool's own Mission instance goes into the inbox with state NEW
	/// and every phase's progress reset to zero, while curPhase is left unchanged. With no valid
	/// indices, both the slot and its timer stay as they were.
	/// </summary>
	private void GenerateNewDailyMission(int _index)
	{
		if (validMissionIndices.Count > 0)
		{
			int randomMissionIndex = validMissionIndices[Random.Range(0, validMissionIndices.Count)];
			Mission chosenMission = missionPool[randomMissionIndex];

			validMissionIndices.Remove(randomMissionIndex);

			chosenMission.activeState = MissionState.NEW;
			for (int phase = 0; phase < chosenMission.phases.Count; ++phase)
			{
				chosenMission.phases[phase].curNum = 0;
			}
			inboxMissions[_index] = chosenMission;
			missionTimers[_index] = -1;
		}
	}

	/// <summary>
	/// Runs the same countdown as Update, but for an elapsed time passed in by the caller. Each
	/// slot refills at most once per call: with secondsToRespawn 100, a timer of 30 and _deltaTime
	/// 500, the timer reaches 530, one mission is dealt, the timer becomes -1 and the extra time is
	/// dropped.
	/// </summary>
	public void ResolvePassedTime(float _deltaTime)
	{
		// Loop through each index
		for (int index = 0; index < numDailyMissions; ++index)
		{
			// Check if we're looking to respawn
			if (missionTimers[index] >= 0)
			{
				// Increment timer
				missionTimers[index] += _deltaTime;

				// Check if we respawn
				if (missionTimers[index] >= secondsToRespawn)
				{
					GenerateNewDailyMission(index);
					missionTimers[index] = -1;
				}
			}
		}
	}
}
#endregion
