/*
 * Stages are started one at a time, and each running stage calls AdvanceStage when it is done.
 * When the last stage ends, every lock is lifted and the finished flag is stored. As a data
 * handler, the controller writes its own state and then each stage's state into the base save, and
 * reads them back in the same order.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the tutorial stages in order on a new first base, unless the player chose a game without it
/// ("tutorial_finished"), and holds the locks the stages put on buildings and buttons.
/// </summary>
public class TutorialController : MonoBehaviour, IDataHandler
{
	public TutorialStageBase[] stages;

	// LOCKED BUTTONS ==========================================================================================
	public Button buildButton;
	public Button closeBuildButton;
	public Button closeBuildButtonHidePannel;
	public Button[] notNeededButtons;

	// MISC DATA ===============================================================================================
	private int curStage;
	private bool isRunning;
	/// <summary>
	/// A flag other code reads through ShouldBuildingsRun; the stages may clear it, and it is set
	/// back to true when the tutorial ends.
	/// </summary>
	private bool shouldBuildingsRun = true;



	// STAGES ==================================================================================================
	public bool IsRunning()
	{
		return isRunning;
	}

	public void AdvanceStage()
	{
		// The current stage must be in range here; the old stage is ended before the next one
		// starts.
		stages[curStage].OnEnd();
		curStage++;

		if (curStage < stages.Length)
		{
			stages[curStage].OnStart(true);
			return;
		}

		// This point is reached only after the last stage ends.
		isRunning = false;
		shouldBuildingsRun = true;
		LockAllBuildings(false);
		LockAllNotNeededButtons(false);
		FreezeAllBuildings(false);
		// This flag keeps InitializeValues from starting the tutorial again in any later game.
		SecurePlayerPrefs.SetInt("tutorial_finished", 1);
		SecurePlayerPrefs.Save();

		AchievementManager achievements = FindObjectOfType<AchievementManager>();
		if (achievements != null)
		{
			achievements.ReportProgress(AchievementType.TUTORIAL, 1);
		}
	}

	public bool ShouldBuildingsRun()
	{
		return shouldBuildingsRun;
	}

	public void SetShouldBuildingsRun(bool _shouldRun)
	{
		shouldBuildingsRun = _shouldRun;
	}



	// LOCKS ===================================================================================================
	public void LockAllBuildings(bool _lock)
	{
		BuildingController[] buildings = FindObjectsOfType<BuildingController>();
		for (int i = 0; i < buildings.Length; i++)
		{
			// Turning off the collider stops the building from being tapped; it has no other
			// effect on the building.
			buildings[i].myCollider.enabled = !_lock;
		}
	}

	public void LockHabitat(bool _lock)
	{
		LockBuildingsOfType("Buildings/HabitatPrefab", _lock);
	}

	public void LockSolarPannels(bool _lock)
	{
		LockBuildingsOfType("Buildings/SolarPrefab", _lock);
	}

	public void LockGreenHouse(bool _lock)
	{
		LockBuildingsOfType("Buildings/GreenhousePrefab", _lock);
	}

	private void LockBuildingsOfType(string _prefabName, bool _lock)
	{
		BuildingController[] buildings = FindObjectsOfType<BuildingController>();
		for (int i = 0; i < buildings.Length; i++)
		{
			// Only buildings whose prefabName exactly matches the given path are affected.
			if (buildings[i].prefabName == _prefabName)
			{
				buildings[i].myCollider.enabled = !_lock;
			}
		}
	}

	public void FreezeAllBuildings(bool _freeze)
	{
		BuildingController[] buildings = FindObjectsOfType<BuildingController>();
		for (int i = 0; i < buildings.Length; i++)
		{
			buildings[i].SetBuildingFrozen(_freeze);
		}
	}

	public void LockAllNotNeededButtons(bool _lock)
	{
		buildButton.interactable = !_lock;
		closeBuildButton.interactable = !_lock;
		closeBuildButtonHidePannel.interactable = !_lock;
		for (int i = 0; i < notNeededButtons.Length; i++)
		{
			notNeededButtons[i].interactable = !_lock;
		}
	}



	// DATA HANDLER ============================================================================================
	private static bool IsFirstBase()
	{
		// "current_base" is the index the planet view stores when entering a base; only base 0
		// gets the tutorial.
		return SecurePlayerPrefs.GetInt("current_base") == 0;
	}

	public void InitializeValues()
	{
		curStage = 0;
		shouldBuildingsRun = true;
		// The tutorial runs only when there are stages, it has not been finished or skipped, and
		// this is the first base.
		isRunning = stages.Length > 0 && !SecurePlayerPrefs.HasKey("tutorial_finished") && IsFirstBase();

		if (isRunning)
		{
			// Every stage gets OnTutorialStarted before the first stage's OnStart.
			for (int i = 0; i < stages.Length; i++)
			{
				stages[i].OnTutorialStarted();
			}
			stages[0].OnStart(true);
		}
	}

	public void Save(BinaryWriter _writer)
	{
		_writer.Write(curStage);
		_writer.Write(isRunning);
		_writer.Write(shouldBuildingsRun);
		// Each stage appends its own data after the three controller fields, in array order; Load
		// reads them back in the same order, so the stage list must not change between save and
		// load.
		for (int i = 0; i < stages.Length; i++)
		{
			stages[i].Save(_writer);
		}
	}

	public void Load(BinaryReader _reader)
	{
		curStage = _reader.ReadInt32();
		isRunning = _reader.ReadBoolean();
		shouldBuildingsRun = _reader.ReadBoolean();

		bool firstBase = IsFirstBase();
		for (int i = 0; i < stages.Length; i++)
		{
			stages[i].Load(_reader, firstBase);
		}

		// When the saved tutorial is not running, buildings and buttons are unlocked after
		// loading.
		if (!isRunning)
		{
			LockAllBuildings(false);
			LockAllNotNeededButtons(false);
		}
	}

	public void Reset()
	{
		// Unlike InitializeValues, this only clears the state and starts no stage.
		curStage = 0;
		isRunning = false;
		shouldBuildingsRun = true;
	}
}
