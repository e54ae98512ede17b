/*
 * Owns every hired specialist and a four-entry recruit pool, and turns population growth into open
 * hiring slots. Initialize runs once, from InitializeValues or Load. It copies tuning values from
 * the parameters manager, splits the name lists, and loads skill definitions from update data when
 * a save file exists, otherwise from bundled XML. Recruits are generated as disabled controllers
 * kept out of the specialist list. ClaimRecruit moves one into the list, uses up a slot and
 * refills the empty pool entry. Save and Load share a fixed record order, and Load regenerates the
 * whole pool once a new calendar day has begun.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using System;

/// <summary>
/// Pairs a skill definition with a level and progress. The manager keeps one per skill as a
/// template, and each specialist gets its own array built from it.
/// </summary>
public class SpecialistSkill
{
	public SpecialistSkillData data;
	public int curLevel;
	public int curProgress;
};

public class SpecialistManager : ManagerBase
{
	/// <summary>
	/// Pool size; entry 3 is generated as premium and logged differently when claimed.
	/// </summary>
	private const int MAX_RECRUITS = 4;
	/// <summary>
	/// Tags written before each recruit record so Load can tell a stored recruit from an empty pool
	/// entry.
	/// </summary>
	private const string RECORD_START = "spec";
	private const string RECORD_NULL = "null";

	/// <summary>
	/// These tuning fields are overwritten from game parameters in Initialize.
	/// </summary>
	[HideInInspector]
	public int populationPerSpecialist;
	[HideInInspector]
	public int minStartSkillPoints;
	[HideInInspector]
	public int maxStartSkillPoints;
	[HideInInspector]
	public int minPremiumStartSkillPoints;
	[HideInInspector]
	public int maxPremiumStartSkillPoints;
	[HideInInspector]
	public float minHealRate;
	[HideInInspector]
	public float maxHealRate;

	public Sprite slotSprite;
	public Sprite[] maleHairSprites;
	public Sprite[] femaleHairSprites;
	public Sprite[] maleFaceSprites;
	public Sprite[] femaleFaceSprites;
	public Sprite bodySprite;

	public GameObject specialistPrefab;
	public TextAsset firstNameList;
	public TextAsset lastNameList;
	public TextAsset maleNameList;
	public TextAsset femaleNameList;
	public TextAsset skillsXML;

	private int maxSpecialists;
	private string[] maleNames;
	private string[] femaleNames;
	private SpecialistSkill[] skillList;
	private List<SpecialistController> specialists;
	/// <summary>
	/// Entries are null briefly between a claim and the refill that follows it.
	/// </summary>
	private SpecialistController[] recruitPool;	
	/// <summary>
	/// Midnight of the day the pool was last fully regenerated, stored as DateTime.ToString text
	/// and parsed back in Load.
	/// </summary>
	private string lastRecruitGenDate;
	/// <summary>
	/// Slots earned but not yet filled; ClaimRecruit lowers it and never below zero.
	/// </summary>
	public int openSlots;
	/// <summary>
	/// Slots added with _ignore; subtracted in the population formulas so they don't raise the next
	/// population requirement.
	/// </summary>
	private int slotsToIgnore;
	/// <summary>
	/// Next id to hand out; saved so ids stay unique across loads.
	/// </summary>
	private int specialistIDIncrement;
	private ResourceController resourceController;
	private AchievementManager achievementManager;
	private TutorialController tutorialController;
	private GameParameters gameParams;
	private TipManager tipManager;
	private UnlockDisplayController unlockDisplay;
	private DynamicTranslationController translator;
    
	private void Initialize()
	{
		if(isInitialized == false)
		{
			gameParams = FindObjectOfType<ParametersManager>().GetParameters();

			populationPerSpecialist = gameParams.population_amountPerSpecialist;
			minStartSkillPoints = gameParams.population_minStartingSkillPoints;
			maxStartSkillPoints = gameParams.population_maxStartingSkillPoints;
			minPremiumStartSkillPoints = gameParams.population_minPremiumSkillPoints;
			maxPremiumStartSkillPoints = gameParams.population_maxPremiumSkillPoints;
			minHealRate = gameParams.population_minHealRate;
			maxHealRate = gameParams.population_maxHealRate;
			
			tutorialController = FindObjectOfType<TutorialController>();
			resourceController = FindObjectOfType<ResourceController>();
			achievementManager = FindObjectOfType<AchievementManager>();
			tipManager = FindObjectOfType<TipManager>();
			unlockDisplay = FindObjectOfType<UnlockDisplayController>();
			translator = GetComponent<DynamicTranslationController>();

			// Each line of a name list is one entry of the form "<surname> <given name>"; index 0
			// is used as the last name and index 1 as the first.
			maleNames = maleNameList.ToString().Split('\n');
			femaleNames = femaleNameList.ToString().Split('\n');

			SpecialistSkillXMLLoader skillData = null;			
			// The presence of a save file selects the skill data source.
			if(File.Exists(Application.persistentDataPath + "/data.save"))
			{
				skillData = SpecialistSkillXMLLoader.Load(Utility.LoadXMLBytesFromUpdate(1));
			}
			else
			{
				skillData = SpecialistSkillXMLLoader.Load(skillsXML.bytes);
			}			
			// Template array; its length fixes how many skills every specialist gets.
			skillList = new SpecialistSkill[skillData.skills.Length];
			for(int i=0;i<skillData.skills.Length;++i)
			{
				skillList[i] = new SpecialistSkill();
				skillList[i].data = skillData.skills[i];
			}

			specialistIDIncrement = 0;
			specialists = new List<SpecialistController>();
			recruitPool = new SpecialistController[MAX_RECRUITS];

			isInitialized = true;
		}
	}

	void Start()
	{
		
	}

	void Update()
	{
		if(isInitialized == true)
		{
			int curPopulation = resourceController.GetCurResourceCount(ResourceType.POPULATION);
			// Grants a slot once population covers one more specialist than the current
			// specialists plus unignored slots. With 10 per specialist, 2 specialists, 1 open slot
			// and none ignored, the requirement is 30, so a population of 40 adds a slot. At most
			// one slot is added per frame.
			if(curPopulation - (GetSpecialists().Length + openSlots - slotsToIgnore) * populationPerSpecialist >= populationPerSpecialist)
			{
				AddSpecialistSlot();
			}
		}
	}

	public int GetNextSpecialistPopulation()
	{
		// Same formula as Update plus one; in the example above it returns 40.
		return (GetSpecialists().Length + openSlots - slotsToIgnore + 1) * populationPerSpecialist;
	}

	public void AddSpecialistSlot(bool _ignore = false)
	{
		openSlots++;
		if(_ignore == true)
		{
			slotsToIgnore++;
		}

		// Ignored slots, and any slot granted during the tutorial, are added without the unlock
		// popup.
		if(tutorialController.IsRunning() == false && _ignore == false)
		{
			unlockDisplay.QueueUnlock(translator.GetText("unlock_title"), translator.GetText("unlock_body"), slotSprite);
		}
	}

	private SpecialistController GenerateSpecialist(bool _isPremium = false)
	{
		// Every generated specialist is parented under the manager and given a fresh id, including
		// recruits.
		SpecialistController newSpecialist = Instantiate(specialistPrefab).GetComponent<SpecialistController>();
		newSpecialist.id = specialistIDIncrement;
		specialistIDIncrement++;
		newSpecialist.transform.parent = transform;
		
		// Integer Random.Range excludes its maximum, so 50..99 out of 0..99 gives an even split.
		newSpecialist.isFemale = UnityEngine.Random.Range(0,100) >= 50;
		newSpecialist.nameIndex = newSpecialist.isFemale ? GenerateFemaleNameIndex() : GenerateMaleNameIndex();

		var nameData = (newSpecialist.isFemale ? femaleNames[newSpecialist.nameIndex] : maleNames[newSpecialist.nameIndex]).Split(' ');
		newSpecialist.firstName = nameData[1];
		newSpecialist.lastName = nameData[0];

		newSpecialist.hairSpriteIndex = UnityEngine.Random.Range(0, newSpecialist.isFemale ? femaleHairSprites.Length : maleHairSprites.Length);
		newSpecialist.faceSpriteIndex = UnityEngine.Random.Range(0, newSpecialist.isFemale ? femaleFaceSprites.Length : maleFaceSprites.Length);

		newSpecialist.healRate = UnityEngine.Random.Range(minHealRate, maxHealRate);
		// One is added to the maximum because the integer overload excludes it; this makes the
		// health range inclusive.
		newSpecialist.SetMaxHealth(UnityEngine.Random.Range(gameParams.population_minStartHealth, gameParams.population_maxStartHealth + 1));
		newSpecialist.SetCurHealth(newSpecialist.GetMaxHealth());

		newSpecialist.skills = new SpecialistSkill[skillList.Length];
		newSpecialist.lastDisplayedSkillLevel = new int[skillList.Length];
		int minSkillPoints = _isPremium ? minPremiumStartSkillPoints : minStartSkillPoints;
		int maxSkillPoints = _isPremium ? maxPremiumStartSkillPoints : maxStartSkillPoints;

		for(int i=0;i<skillList.Length;++i)
		{
			newSpecialist.skills[i] = new SpecialistSkill();
			newSpecialist.skills[i].data = skillList[i].data;
			// Starting levels are drawn inclusively between the normal or premium bounds, and
			// lastDisplayedSkillLevel is set to the same value.
			newSpecialist.skills[i].curLevel = UnityEngine.Random.Range(minSkillPoints, maxSkillPoints + 1);
			newSpecialist.lastDisplayedSkillLevel[i] = newSpecialist.skills[i].curLevel;
		}

		newSpecialist.assignedRover = null;

		// Added to the list here; GenerateRecruits removes recruits again right after creating
		// them.
		specialists.Add(newSpecialist);
		return newSpecialist;
	}

	public void SetSpecialistSkills(int _slotIndex, int[] skillLevels)
	{
		// An out-of-range index or an empty pool entry is ignored. skillLevels needs at least one
		// entry per skill.
		if(_slotIndex < recruitPool.Length && recruitPool[_slotIndex] != null)
		{
			for(int i=0;i<recruitPool[_slotIndex].skills.Length;++i)
			{
				// Each stored level is one less than the given value, so input {3,1} stores 2 and
				// 0.
				recruitPool[_slotIndex].skills[i].curLevel = skillLevels[i] - 1;
			}
		}
	}

	public void RemoveSpecialist(SpecialistController _controller)
	{
		specialists.Remove(_controller);
		tipManager.ShowTip(TipType.DEAD_SPECIALIST);
		Destroy(_controller.gameObject);
	}

	public SpecialistSkill[] GetSkillList()
	{
		return skillList;
	}

	private int GenerateMaleNameIndex()
	{
		return UnityEngine.Random.Range(0, maleNames.Length);
	}

	private int GenerateFemaleNameIndex()
	{
		return UnityEngine.Random.Range(0, femaleNames.Length);
	}

	public SpecialistController[] GetSpecialists()
	{
		// Disabled controllers are excluded; a new array is built on every call, so callers may
		// keep or change it freely.
		List<SpecialistController> returnList = new List<SpecialistController>();
		for(int i=0;i<specialists.Count;++i)
		{
			if(specialists[i].enabled == true)
			{
				returnList.Add(specialists[i]);
			}
		}

		return returnList.ToArray();
	}

	public SpecialistController[] GetIdleSpecialists()
	{
		List<SpecialistController> returnList = new List<SpecialistController>();
		for(int i=0;i<specialists.Count;++i)
		{
			if(specialists[i].enabled == true && specialists[i].assignedBuilding == null && specialists[i].assignedRover == null)
			{
				returnList.Add(specialists[i]);
			}
		}

		return returnList.ToArray();
	}

	public SpecialistController[] GetActiveSpecialists()
	{
		List<SpecialistController> returnList = new List<SpecialistController>();
		for(int i=0;i<specialists.Count;++i)
		{
			if(specialists[i].enabled == true && specialists[i].assignedBuilding != null)
			{
				returnList.Add(specialists[i]);
			}
		}

		return returnList.ToArray();
	}

	public SpecialistController[] GetRoverSpecialists()
	{
		List<SpecialistController> returnList = new List<SpecialistController>();
		for(int i=0;i<specialists.Count;++i)
		{
			if(specialists[i].enabled == true && specialists[i].assignedRover != null)
			{
				returnList.Add(specialists[i]);
			}
		}

		return returnList.ToArray();
	}

	public SpecialistController GetSpecialistByID(int _id)
	{
		for(int i=0;i<specialists.Count;++i)
		{
			// Searches only hired specialists, so recruit-pool ids are never found.
			if(specialists[i].id == _id)
			{
				return specialists[i];
			}
		}

		return null;
	}

	public SpecialistController[] GetRecruits()
	{
		// Returns the live pool array, which may contain null entries.
		return recruitPool;
	}

	public Sprite GetFaceSprite(int _index, bool _isFemale)
	{
		Sprite[] sprites = _isFemale ? femaleFaceSprites : maleFaceSprites;
		// Clamps out-of-range indices: with 5 sprites, index 7 gives 4 and index -1 gives 0.
		int safeIndex = _index < 0 ? 0 : _index >= sprites.Length ? sprites.Length - 1 : _index;
		return sprites[safeIndex];
	}

	public Sprite GetHairSprite(int _index, bool _isFemale)
	{
		Sprite[] sprites = _isFemale ? femaleHairSprites : maleHairSprites;
		int safeIndex = _index < 0 ? 0 : _index >= sprites.Length ? sprites.Length - 1 : _index;
		return sprites[safeIndex];
	}

	public int GetNumOpenSlots()
	{
		return openSlots;
	}

	public void ClaimRecruit(int _index)
	{
		// Reads the first four skills, so at least four skill definitions are required.
		int skillTotal = recruitPool[_index].skills[0].curLevel + recruitPool[_index].skills[1].curLevel + 
						 recruitPool[_index].skills[2].curLevel + recruitPool[_index].skills[3].curLevel;

		if(GoogleAnalyticsV4.instance != null)
		{
			// Pool index 3 is the premium entry and is logged as a spend rather than as a recruit
			// with a skill total.
			if(_index == 3)
			{
				GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Synthium").SetEventAction("Spent").SetEventLabel("Premium Specialist"));
			}
			else
			{
				GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Specialist").SetEventAction("Recruited").SetEventValue(skillTotal));
			}
		}

		achievementManager.ReportProgress(AchievementType.HIRE_SPECIALIST, 1);
		specialists.Add(recruitPool[_index]);
		recruitPool[_index].enabled = true;
		recruitPool[_index] = null;
		openSlots--;

		if(openSlots < 0)
		{
			openSlots = 0;
		}

		// Passing false keeps the other three recruits and only fills the emptied entry; the
		// generation date is left unchanged.
		GenerateRecruits(false);
	}

	public void GenerateRecruits(bool _removeOld = true)
	{
		for(int i=0;i<MAX_RECRUITS;++i)
		{
			// With _removeOld, every existing recruit is destroyed and replaced, and today's
			// midnight is stamped as the generation date.
			if(_removeOld == true && recruitPool[i] != null)
			{
				Destroy(recruitPool[i].gameObject);
				recruitPool[i] = null;
			}

			if(recruitPool[i] == null)
			{
				recruitPool[i] = GenerateSpecialist(i == 3);
				// Disabled and removed from the hired list, so recruits don't count toward slots,
				// lists or passed-time updates until claimed.
				recruitPool[i].enabled = false;
				specialists.Remove(recruitPool[i]);
			}
		}

		if(_removeOld == true)
		{
			DateTime curTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
			lastRecruitGenDate = curTime.ToString();
		}
	}

	public override void InitializeValues()
	{
		Initialize();
		// Fresh game path: initialize, then fill the pool and stamp the date.
		GenerateRecruits();
	}

	public override void	Save(BinaryWriter _writer)
	{
		// The record order must match Load: id counter, date, open slots, ignored slots,
		// specialist count, each specialist, then one tagged record per pool entry.
		_writer.Write(specialistIDIncrement);
		_writer.Write(lastRecruitGenDate);

		_writer.Write(openSlots);
		_writer.Write(slotsToIgnore);
		_writer.Write(specialists == null ? 0 : specialists.Count);

		if(specialists != null)
		{
			for(int i=0;i<specialists.Count;++i)
			{
				specialists[i].Save(_writer);
			}
		}

		for(int i=0;i<recruitPool.Length;++i)
		{
			if(recruitPool[i] != null)
			{
				_writer.Write(RECORD_START);
				recruitPool[i].Save(_writer);
			}
			else
			{
				_writer.Write(RECORD_NULL);
			}
		}
	}

	public override void Load(BinaryReader _reader)
	{
		// Must run first, because reading specialists needs skillList and the name arrays.
		Initialize();
		specialistIDIncrement = _reader.ReadInt32();
		lastRecruitGenDate = _reader.ReadString();

		openSlots = _reader.ReadInt32();
		slotsToIgnore = _reader.ReadInt32();
		int numSpecialists = _reader.ReadInt32();

		SpecialistController newSpecialist = null;
		for(int i=0;i<numSpecialists;++i)
		{
			newSpecialist = Instantiate(specialistPrefab).GetComponent<SpecialistController>();
			newSpecialist.transform.parent = transform;

			// Skill objects and their definitions are created before the controller's Load so it
			// has somewhere to read levels into.
			newSpecialist.skills = new SpecialistSkill[skillList.Length];
			for(int j=0;j<skillList.Length;++j)
			{
				newSpecialist.skills[j] = new SpecialistSkill();
				newSpecialist.skills[j].data = skillList[j].data;
			}

			newSpecialist.Load(_reader);
			// Names are not stored; they are rebuilt from the saved gender and name index.
			var nameData = (newSpecialist.isFemale ? femaleNames[newSpecialist.nameIndex] : maleNames[newSpecialist.nameIndex]).Split(' ');
			newSpecialist.firstName = nameData[1];
			newSpecialist.lastName = nameData[0];
			specialists.Add(newSpecialist);
		}

		for(int i=0;i<recruitPool.Length;++i)
		{
			string recordType = _reader.ReadString();

			// Any tag other than RECORD_NULL is treated as a stored recruit.
			if(recordType != RECORD_NULL)
			{
				newSpecialist = Instantiate(specialistPrefab).GetComponent<SpecialistController>();
				newSpecialist.transform.parent = transform;

				newSpecialist.skills = new SpecialistSkill[skillList.Length];
				for(int j=0;j<skillList.Length;++j)
				{
					newSpecialist.skills[j] = new SpecialistSkill();
					newSpecialist.skills[j].data = skillList[j].data;
				}

				newSpecialist.Load(_reader);
				var nameData = (newSpecialist.isFemale ? femaleNames[newSpecialist.nameIndex] : maleNames[newSpecialist.nameIndex]).Split(' ');
				newSpecialist.firstName = nameData[1];
				newSpecialist.lastName = nameData[0];
				recruitPool[i] = newSpecialist;
			}
		}

		DateTime curTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
		DateTime prevTime = Convert.ToDateTime(lastRecruitGenDate);
		// If today's midnight is later than the stored date, the pool is fully regenerated, which
		// also replaces the recruits just read.
		if(curTime.CompareTo(prevTime) > 0)
		{
			GenerateRecruits();
		}
	}

	public override void Reset()
	{
		// Destroys hired specialists and pooled recruits, zeroes the counters, then rebuilds an
		// empty list and a fresh pool.
		for(int i=0;i<specialists.Count;++i)
		{
			Destroy(specialists[i].gameObject);
		}
		for(int i=0;i<recruitPool.Length;++i)
		{
			if(recruitPool[i] != null)
			{
				Destroy(recruitPool[i].gameObject);
			}
		}
		openSlots = 0;
		slotsToIgnore = 0;
		specialistIDIncrement = 0;
		specialists = new List<SpecialistController>();
		recruitPool = new SpecialistController[MAX_RECRUITS];
		GenerateRecruits();
	}

	public override void ResolvePassedTime(float _deltaTime)
	{
		for(int i=0;i<specialists.Count;++i)
		{
			// Only hired specialists with neither a building nor a rover advance through passed
			// time here.
			if(specialists[i].assignedBuilding == null && specialists[i].assignedRover == null)
			{
				specialists[i].CustomUpdate(_deltaTime);
			}
		}
	}
}
