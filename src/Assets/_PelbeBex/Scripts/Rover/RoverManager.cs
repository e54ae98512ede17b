/*
 * Owns every RoverController in the scene and the list of garages waiting for a rover build, and
 * loads the rover type data that gives each new rover its stats. CreateRover and Load instantiate
 * the prefab and add rovers to the list, and RemoveRover destroys one and tells its garage. The
 * query methods filter that list by state, name, id or map cell. Each frame it runs rover disaster
 * checks on a timer and keeps the ROVERS resource count equal to the number of rovers. Save writes
 * every rover's primary record and then every secondary record, and Load reads them back in that
 * same order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Manages the exterior allocation of rover slots, and their control.
/// </summary>
public class RoverManager : ManagerBase {

	public GameObject roverPrefab;
	public TextAsset roverDataFile;
	public Sprite unlockSprite;
	public Sprite[] roverSprites;

	private RoverXMLLoader roverFactory;
	private DisasterManager disasterManager;
	private List<RoverController> rovers;
	private List<RoverGarageController> roverSlots;
	private MapController mapController;
	private ResourceController resourceController;
	private UnlockDisplayController unlockDisplay;
	private TutorialController tutorialController;
	private GameParameters gameParams;
	private DynamicTranslationController translator;
	private float disasterAccumulator;
	private int currentRover;

	/// <summary>
	/// Runs only once, guarded by isInitialized. CreateRover, AddRoverSlot, InitializeValues and
	/// Load call it in case Start has not run yet.
	/// </summary>
	void Initialize()
	{
		if(!isInitialized)
		{
			// An existing rovers list is kept, while roverSlots is always replaced.
			if(rovers == null)
			{
				rovers = new List<RoverController>();
			}
			roverSlots = new List<RoverGarageController>();
			mapController = FindObjectOfType<MapController>();
			resourceController = FindObjectOfType<ResourceController>();
			disasterManager = FindObjectOfType<DisasterManager>();
			unlockDisplay = FindObjectOfType<UnlockDisplayController>();
			tutorialController = FindObjectOfType<TutorialController>();
			gameParams = FindObjectOfType<ParametersManager>().GetParameters();
			translator = GetComponent<DynamicTranslationController>();

			// When a save file exists, rover data comes from Utility.LoadXMLBytesFromUpdate;
			// otherwise it comes from the bundled roverDataFile asset.
			if (File.Exists(Application.persistentDataPath + "/data.save"))
			{
				roverFactory = RoverXMLLoader.Load(Utility.LoadXMLBytesFromUpdate(7));
			}
			else
			{
				roverFactory = RoverXMLLoader.Load(roverDataFile.bytes);
			}

			isInitialized			= true;
		}
	}

	void Start()
	{
		Initialize();
	}

	void Update()
	{
		if(rovers != null && rovers.Count > 0)
		{
			// Time accumulates only while rovers exist. The counter is reset to zero rather than
			// reduced, so any time past the interval is dropped.
			disasterAccumulator += Time.deltaTime;
			if(disasterAccumulator >= gameParams.buildings_timeBetweenDisasterChecks)
			{
				disasterAccumulator = 0;
				disasterManager.CheckDisasters(DisasterType.ROVER, rovers.ToArray(), true);
			}
		}

		// keep the resource controller values updated (this is necessary for updating load resources)
		int cur = resourceController.GetCurResourceCount(ResourceType.ROVERS);
		// Example: if the resource shows 2 and there are 3 rovers, ModResource is called with +1.
		if(cur != rovers.Count)
		{
			resourceController.ModResource(ResourceType.ROVERS, rovers.Count - cur, true);
		}
	}

	/// <summary>
	/// Creates a rover.
	/// </summary>
	public int CreateRover(Vector3 _hangarPosition, int _type)
	{
		if (!isInitialized)
		{
			Initialize();
		}

		if (rovers == null)
		{
			rovers = new List<RoverController>();
		}

		GameObject go = Instantiate(roverPrefab);
		// idCount is read before the increment below, so when idCount is 4 the name ends in 5 and
		// the rover's index is 4.
		go.name = roverFactory.data[_type].name + " " + (RoverController.idCount + 1); // note, idCount right here is the next 0 based index, + 1 to print rover number
		go.transform.position = _hangarPosition;
		RoverController rc = go.GetComponent<RoverController>();
		rc.roverType = _type;
		rc.SetData(roverFactory.data[_type]);
		rc.index = RoverController.idCount++;
		// A new rover starts by adding its type's maxHealth through ModHealth.
		rc.ModHealth(roverFactory.data[_type].maxHealth);
		rovers.Add(rc);
		// Returns the index plus one; RoverGarageController subtracts one before it calls
		// GetRoverWithID.
		return rc.index + 1;
	}

	/// <summary>
	/// Removes Rover from rover manager management. Use when upgrading, or any time you want to dissociate a rover hardware unit from its tracking
	/// by the RoverManager.
	/// </summary>
	/// <param name="_controller">Controller.</param>
	public void RemoveRover(RoverController _controller)
	{
		// The rover is also removed from its garage, which then registers a slot through
		// AddRoverSlot, before the GameObject is destroyed.
		rovers.Remove(_controller);
		if(_controller.garageController != null)
		{
			_controller.garageController.GetComponent<RoverGarageController>().RemoveRover(_controller);
		}
		Destroy(_controller.gameObject);
	}

	public void LockAllRovers(bool _lock)
	{
		for(int i = 0; i < rovers.Count; i++)
		{
			// Locking a rover disables its BoxCollider.
			rovers[i].GetComponent<BoxCollider>().enabled = !_lock;
		}
	}

	public RoverController[] GetRovers()
	{
		return rovers.ToArray();
	}

	public RoverController[] GetActiveRovers()
	{
		List<RoverController> collection = new List<RoverController>();

		for(int i = 0; i < rovers.Count; i++)
		{
			if(rovers[i].IsTasking())
			{
				collection.Add(rovers[i]);
			}
		}

		return collection.ToArray();
	}

	public RoverController[] GetIdleRovers()
	{
		List<RoverController> idles = new List<RoverController>();

		for(int i = 0; i < rovers.Count; i++)
		{
			if(rovers[i].IsIdle())
			{
				idles.Add(rovers[i]);
			}
		}

		return idles.ToArray();
	}

	public RoverController[] GetUpgradingRovers()
	{
		List<RoverController> collection = new List<RoverController>();

		for(int i = 0; i < rovers.Count; i++)
		{
			if(rovers[i].IsUpgrading())
			{
				collection.Add(rovers[i]);
			}
		}

		return collection.ToArray();
	}

	public RoverController[] GetRoversNotUpgrading()
	{
		List<RoverController> collection = new List<RoverController>();

		for(int i = 0; i < rovers.Count; i++)
		{
			if(!rovers[i].IsUpgrading())
			{
				collection.Add(rovers[i]);
			}
		}

		return collection.ToArray();
	}

	public RoverController GetIdleRover()
	{
		for(int i = 0; i < rovers.Count; i++)
		{
			if(rovers[i].IsIdle())
			{
				return rovers[i];
			}
		}
		return null;
	}

	public RoverController GetRoverByName(string _name)
	{
		for(int i = 0; i < rovers.Count; i++)
		{
			if(rovers[i].gameObject.name == _name)
			{
				return rovers[i];
			}
		}
		return null;
	}

	public RoverController GetNextRover()
	{
		// Returns rovers in list order, one per call, and the cursor only moves forward.
		// RoverGarageController.Load uses this to give loaded rovers to garages.
		return currentRover >= rovers.Count ? null : rovers[currentRover++];
	}

	public RoverController GetIdleRoverWithName(string _name)
	{
		for(int i = 0; i < rovers.Count; i++)
		{
			if(rovers[i].IsIdle() && rovers[i].gameObject.name == _name)
			{
				return rovers[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Scans the whole list, so if two rovers share an index the later one is returned; returns
	/// null when none matches.
	/// </summary>
	public RoverController GetRoverWithID(int _id)
	{
		RoverController rc = null;

		for(int i = 0; i < rovers.Count; i++)
		{
			if(rovers[i].index == _id)
			{
				rc = rovers[i];
			}
		}

		return rc;
	}

	public RoverController[] GetControllersInCell(int _x, int _z)
	{
		List<RoverController> rc = new List<RoverController>();
		for(int i = 0; i < rovers.Count; i++)
		{
			// Idle rovers are skipped. Each remaining rover is matched by the map cell under its
			// world position, with the cell's y holding the z coordinate.
			if(!rovers[i].IsIdle())
			{
				Vector2 vec = mapController.GetCellFromWorldPos(rovers[i].transform.position);
				if(vec.x == _x && vec.y == _z)
				{
					rc.Add(rovers[i]);
				}
			}
		}
		return rc.ToArray();
	}

	public void AddRoverSlot(RoverGarageController _garage)
	{
		if(roverSlots == null)
		{
			Initialize();
		}

		// A garage already in the list is ignored, so the unlock notice is queued only when a
		// garage is first added, and never while the tutorial runs.
		if(!roverSlots.Contains(_garage))
		{
			roverSlots.Add(_garage);
			if (!tutorialController.IsRunning())
			{
				unlockDisplay.QueueUnlock(translator.GetText("rover_unlock_title"), translator.GetText("rover_unlock_body"), unlockSprite);
			}
		}
	}

	public void RemoveRoverSlot(RoverGarageController _garage)
	{
		if(roverSlots != null)
		{
			roverSlots.Remove(_garage);
		}
	}

	/// <summary>
	/// To be used for safely retrieving the collection to make changes (e.g. in a loop) without invoking a standard loop iteration error
	/// which occurs when manipulating the list externally, due to List class constraints
	/// </summary>
	public RoverGarageController[] GetRoverSlots()
	{
		return roverSlots.ToArray();
	}
	
	public Sprite GetSpriteForRover(RoverController _rover)
	{
		// Each sprite covers five levels: level 7 gives 7 / 5 = 1.4, which is floored to
		// roverSprites[1].
		return roverSprites[Mathf.FloorToInt(_rover.GetCurrentLevel() / 5f)];
	}

	public override void InitializeValues()
	{
		Initialize();   
	}

	public override void Save(BinaryWriter _writer)
	{
		// Layout: the rover count, then each rover's primary record, then each rover's secondary
		// record in the same order.
		_writer.Write(rovers.Count);

		if (rovers.Count > 0)
		{
			// Save first
			for (int i = 0; i < rovers.Count; i++)
			{
				rovers[i].Save(_writer);
			}

			// Save second
			for (int i = 0; i < rovers.Count; i++)
			{
				rovers[i].SecondarySave(_writer);
			}
		}
	}

	public override void Load(BinaryReader _reader)
	{
		Initialize();

		int rCount  = _reader.ReadInt32();

		for(int i = 0; i < rCount; i++)
		{
			// Each primary record must begin with the rover type, which picks the data entry
			// before rc.Load reads the rest.
			int roverType		= _reader.ReadInt32();
			GameObject go		= Instantiate(roverPrefab);
			RoverController rc	= go.GetComponent<RoverController>();
			rc.roverType		= roverType;
			rc.SetData(roverFactory.data[roverType]);
			rc.Load(_reader);
			// Loaded rovers are appended to whatever the list already holds.
			rovers.Add(rc);
		}

		// Secondary records are read only after every rover has been created, and are matched to
		// rovers by list position starting at 0.
		for (int i = 0; i < rCount; i++)
		{
			rovers[i].SecondaryLoad(_reader);
		}
	}

	/// <summary>
	/// Refresh the instance for a complete game reset - including deleting the rovers
	/// </summary>
	public override void Reset()
	{
		// Destroys every rover GameObject, then replaces both lists, which also drops every slot
		// registration.
		for(int i = 0; i < rovers.Count; i++)
		{
			Destroy(rovers[i].gameObject);
		}
		rovers = new List<RoverController>();
		roverSlots = new List<RoverGarageController>();
	}

	public override void ResolvePassedTime(float _deltaTime)
	{
		// The elapsed time is passed to each rover to resolve on its own.
		for(int i = 0; i < rovers.Count; i++)
		{
			rovers[i].ResolvePassedTime(_deltaTime);
		}
	}
}
