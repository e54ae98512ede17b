using UnityEngine;
using System.IO;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Wrapper to make the Rover slots building behave nicely.
/// 
/// Remember the garage is only a vessel for Rovers, not something the player ever interacts with.
/// </summary>
public class RoverGarageController : BuildingDataHandler
{
	/// <summary>
	/// Rovers spawn and park at the garage position plus this offset.
	/// </summary>
	public Vector3 offset = new Vector3(0, 0, 2.5f);
	public float roverBuildTime;

	private List<RoverController> rovers;
	private RoverManager roverManager;
	private BuildingController buildingController;
	private bool isInitialized;
	private bool isBuilding;
	private float elapsedBuildTime;

	void Start()
	{
		Initialize();
	}

	/// <summary>
	/// Explicit call OnUpgrade -> remove from building behaviour, as we want to build on purchase event
	/// </summary>
	public void OnUpgrade()
	{
		// On purchase the rover is built instantly: the build is started and finished in the same
		// call, with no timer.
		AttemptBuildNewRover();
		FinishBuilding();
	}

	/// <summary>
	/// Fixes flat transform e.g. when loading from file.
	/// </summary>
	public void MoveIdleRovers()
	{
		for(int i = 0; i < rovers.Count; i++)
		{
			// Only rovers at the garage (idle or upgrading) are moved; rovers out on tasks keep
			// their position.
			if(rovers[i].IsIdle() || rovers[i].IsUpgrading())
			{
				rovers[i].transform.position = this.transform.position + offset;
			}
		}
	}

	public BuildingController GetBuildingController()
	{
		return buildingController;
	}

	void Update()
	{
		// Builds start automatically while the finished building has fewer rovers than its
		// GetResourceCapIncrease() capacity.
		if(buildingController.enabled &&
		   !buildingController.IsConstructing() && 
		    rovers.Count < buildingController.GetResourceCapIncrease())
		{
			AttemptBuildNewRover();
		}

		// The build timer advances only while the building has power.
		if(isBuilding && buildingController.GetHasPower())
		{
			elapsedBuildTime += Time.deltaTime;
			if(elapsedBuildTime >= roverBuildTime)
			{
				FinishBuilding();
			}
		}
	}

	public void Initialize()
	{
		if(!isInitialized)
		{
			rovers = new List<RoverController>();
			roverManager = FindObjectOfType<RoverManager>();
			buildingController = GetComponent<BuildingController>();
			isInitialized = true;
		}
	}

	public override void OnDataSet()
	{
		Initialize();
	}

	public int GetNumRovers()
	{
		return rovers.Count;
	}

	public RoverController[] GetRovers()
	{
		return rovers.ToArray();
	}

	/// <summary>
	/// Performs some state checking before attempting to initialize the build
	/// </summary>
	public void AttemptBuildNewRover()
	{
		Initialize();
		// One build at a time; the slot stays registered with RoverManager until FinishBuilding
		// removes it.
		if(!isBuilding && rovers.Count < buildingController.GetResourceCapIncrease())
		{
			roverManager.AddRoverSlot(this);
			elapsedBuildTime = 0f;
			isBuilding = true;
		}
	}

	/// <summary>
	/// Creates the new Rover and performs post-build actions if still building.
	/// </summary>
	public void FinishBuilding()
	{
		if(isBuilding)
		{
			// Cleared first so a repeated call cannot create a second rover.
			isBuilding = false;
			// CreateRover returns index + 1, so 1 is subtracted to look the rover up by its id.
			rovers.Add(roverManager.GetRoverWithID(roverManager.CreateRover(transform.position + offset, 0) - 1));
			rovers[rovers.Count - 1].Initialize();
			rovers[rovers.Count - 1].SetGarageController(buildingController);

			FindObjectOfType<AchievementManager>().ReportProgress(AchievementType.BUILD_ROVERS, 1);

			roverManager.RemoveRoverSlot(this);
		}
	}

	public void UpdateBuildTimeLabel(Text _timeLabel)
	{
		_timeLabel.text = Utility.SecondsToTimeString(GetRemainingBuildTime());
	}

	public void RemoveRover(RoverController _controller)
	{
		rovers.Remove(_controller);
		roverManager.AddRoverSlot(this);
	}

	public override void Save(BinaryWriter _writer)
	{
		_writer.Write(isBuilding);
		_writer.Write(elapsedBuildTime);

		_writer.Write(rovers == null ? 0 : rovers.Count);
		if (rovers != null)
		{
			for (int i = 0; i < rovers.Count; i++)
			{
				_writer.Write(rovers[i] == null ? "none" : rovers[i].name);
			}
		}
	}

	public override void Load(BinaryReader _reader)
	{
		Initialize();

		isBuilding = _reader.ReadBoolean();
		elapsedBuildTime = _reader.ReadSingle();

		int numRovers = _reader.ReadInt32();
		RoverController rc = null;
		for (int i = 0; i < numRovers; i++)
		{
			string roverName		= _reader.ReadString();
			// Rovers are taken from RoverManager in list order, not by the saved name, so
			// RoverManager.Load must run first and garages must load in the order they were saved.
			rc = roverManager.GetNextRover();	// this is crazy - means that next time they spawn they spawn where they left off

			if (rc != null)
			{
				rovers.Add(rc);
				rc.SetGarageController(buildingController);
			}
		}
	}

	public bool IsBuilding()
	{
		return isBuilding;
	}

	public float GetRemainingBuildTime()
	{
		return roverBuildTime - elapsedBuildTime;
	}

	public float GetBuildProgress()
	{
		// Ratio from 0 to 1 of the build done. A roverBuildTime of zero yields infinity or NaN.
		return elapsedBuildTime / roverBuildTime;
	}

	public override void ResolvePassedTime(float _deltaTime)
	{
		// Catches up elapsed time build by build, so several rovers can finish in one call. With
		// build time 100, elapsed 30 and delta 250: 70 finishes the first rover, 100 the next, and
		// 80 goes into a third. Leftovers of 0.1s or less are dropped.
		while(_deltaTime > 0.1f && isBuilding)
		{
			// if we are going to be done with the build in less than the passed time, just subtract the remaining build time... otherwise subtract the passed time
			float buildStep			= Mathf.Min(roverBuildTime - elapsedBuildTime, _deltaTime);
			_deltaTime				-= buildStep;
			elapsedBuildTime		+= buildStep;

			if (elapsedBuildTime >= roverBuildTime)
			{
				FinishBuilding();
				
				if (buildingController.enabled && !buildingController.IsConstructing() && rovers.Count < buildingController.GetResourceCapIncrease())
				{
					AttemptBuildNewRover();
				}
			}
		}
	}
}
