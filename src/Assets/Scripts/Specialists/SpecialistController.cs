/*
 * Holds a specialist's health and skill training and keeps its link to a building or a rover. Each
 * frame CustomUpdate picks one of three cases: training in a building that can train, losing
 * health while working, or healing while idle. A specialist whose health reaches zero is
 * unassigned and removed from the SpecialistManager. Assignment first detaches from both kinds of
 * post and is undone if the target did not take the specialist.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// One specialist: looks, health, skills and assignment. Disabled while still a recruit.
/// </summary>
public class SpecialistController : MonoBehaviour
{
	/// <summary>
	/// Skill trained by a specialist assigned to a rover instead of a building.
	/// </summary>
	private const string ROVER_SKILL = "Exploration";

	public int id;
	public bool isFemale;
	public int nameIndex;
	public string firstName;
	public string lastName;
	public int hairSpriteIndex;
	public int faceSpriteIndex;
	public float healRate;
	public SpecialistSkill[] skills;
	/// <summary>
	/// Parallel to skills, by index: the level last shown to the player, compared against curLevel
	/// to flag level-ups.
	/// </summary>
	public int[] lastDisplayedSkillLevel;
	public RoverController assignedRover;
	public BuildingController assignedBuilding;

	private int maxHealth;
	/// <summary>
	/// Kept as a float so small per-frame losses and gains are not rounded away.
	/// </summary>
	private float health;
	/// <summary>
	/// Carries the fraction of training below one whole progress point between frames.
	/// </summary>
	private float trainingAccumulator;

	void Update()
	{
		CustomUpdate(Time.deltaTime);
	}

	public void SetMaxHealth(int _maxHealth)
	{
		maxHealth = _maxHealth;
	}

	public int GetMaxHealth()
	{
		return maxHealth;
	}

	public void SetCurHealth(int _health)
	{
		health = Mathf.Clamp(_health, 0, maxHealth);
	}

	public float GetCurrentHealthPercent()
	{
		// Returns 0 when maxHealth is zero or unset.
		return maxHealth <= 0 ? 0f : health / maxHealth;
	}

	private SpecialistSkill GetSkill(string _name)
	{
		for (int i = 0; skills != null && i < skills.Length; ++i)
		{
			if (skills[i] != null && skills[i].data.name == _name)
			{
				return skills[i];
			}
		}
		return null;
	}

	private int GetSkillIndex(string _name)
	{
		SpecialistSkill skill = GetSkill(_name);
		return skill == null ? -1 : System.Array.IndexOf(skills, skill);
	}

	public SpecialistSkill GetActiveSkill()
	{
		// A building takes precedence over a rover when both are set.
		if (assignedBuilding != null)
		{
			return GetSkill(assignedBuilding.GetAssociatedSkillName());
		}
		if (assignedRover != null)
		{
			return GetSkill(ROVER_SKILL);
		}
		return null;
	}

	public float GetCurrentSkillPercent(string _name)
	{
		SpecialistSkill skill = GetSkill(_name);
		if (skill == null || skill.curLevel >= skill.data.trainingTimes.Length || skill.data.trainingTimes[skill.curLevel] <= 0)
		{
			return 0f;
		}
		// Returns 0 at the top level, for a missing skill or for a zero training time.
		return (float)skill.curProgress / skill.data.trainingTimes[skill.curLevel];
	}

	public int GetCurrentSkillLevel(string _name)
	{
		SpecialistSkill skill = GetSkill(_name);
		// Levels are shown 1-based, so curLevel 0 reads as 1 and a missing skill as 0.
		return skill == null ? 0 : skill.curLevel + 1;
	}

	private bool DisplayLevelUp(string _name)
	{
		int i = GetSkillIndex(_name);
		return i >= 0 && lastDisplayedSkillLevel != null && skills[i].curLevel > lastDisplayedSkillLevel[i];
	}

	private void MarkLevelsSeen(string _name)
	{
		int i = GetSkillIndex(_name);
		if (i >= 0 && lastDisplayedSkillLevel != null)
		{
			lastDisplayedSkillLevel[i] = skills[i].curLevel;
		}
	}

	public bool DisplayEngineeringLevelUp() { return DisplayLevelUp("Engineering"); }
	public bool DisplayExplorationLevelUp() { return DisplayLevelUp("Exploration"); }
	public bool DisplayProductionLevelUp() { return DisplayLevelUp("Production"); }
	public bool DisplaySocialLevelUp() { return DisplayLevelUp("Social"); }
	public void MarkEngineeringLevelsSeen() { MarkLevelsSeen("Engineering"); }
	public void MarkExplorationLevelsSeen() { MarkLevelsSeen("Exploration"); }
	public void MarkProductionLevelsSeen() { MarkLevelsSeen("Production"); }
	public void MarkSocialLevelsSeen() { MarkLevelsSeen("Social"); }

	public void AssignToBuilding(BuildingController _building, int _slot)
	{
		RemoveFromRover();
		RemoveFromBuilding();

		assignedBuilding = _building;
		_building.AssignSpecialist(this, _slot);

		// If the building did not list this specialist after assigning, the assignment failed and
		// the link is cleared.
		if (System.Array.IndexOf(_building.GetSpecialists(), this) < 0)
		{
			assignedBuilding = null;
		}
	}

	public void AssignToRover(RoverController _rover, int _slot, bool _fromUser)
	{
		RemoveFromBuilding();
		RemoveFromRover();

		assignedRover = _rover;
		_rover.AssignSpecialist(this, _slot, _fromUser);

		if (_rover.GetSpecialist(_slot) != this)
		{
			assignedRover = null;
		}
	}

	public void RemoveFromBuilding()
	{
		if (assignedBuilding != null)
		{
			BuildingController building = assignedBuilding;
			// The field is cleared before the building is told, so a call back into
			// RemoveFromBuilding from there finds nothing to do.
			assignedBuilding = null;
			building.RemoveSpecialist(this);
		}
	}

	public void RemoveFromRover()
	{
		if (assignedRover != null)
		{
			RoverController rover = assignedRover;
			assignedRover = null;
			rover.RemoveSpecialist(this);
		}
	}

	/// <summary>
	/// Trains the active skill in a training building, tires while working, heals while resting.
	/// A specialist worked down to no health dies.
	/// </summary>
	public void CustomUpdate(float _deltaTime)
	{
		// In a training building health is left alone. Any other building, or a rover on a job,
		// drains health at healRate per second, and being idle restores it at the same rate up to
		// maxHealth.
		if (assignedBuilding != null && assignedBuilding.CanTrainSpecialists())
		{
			Train(_deltaTime * assignedBuilding.GetTrainingSpeed());
		}
		else if (assignedBuilding != null || (assignedRover != null && assignedRover.IsTasking()))
		{
			health -= _deltaTime * healRate;
			if (health <= 0f)
			{
				health = 0f;
				RemoveFromBuilding();
				RemoveFromRover();
				FindObjectOfType<SpecialistManager>().RemoveSpecialist(this);
			}
		}
		else
		{
			health = Mathf.Min(health + _deltaTime * healRate, maxHealth);
		}
	}

	private void Train(float _amount)
	{
		SpecialistSkill skill = GetActiveSkill();
		if (skill == null)
		{
			return;
		}

		trainingAccumulator += _amount;
		int whole = Mathf.FloorToInt(trainingAccumulator);
		trainingAccumulator -= whole;
		skill.curProgress += whole;

		// Levels up while a higher bonus exists, carrying the extra progress over. For example,
		// trainingTimes [10, 20], three bonuses, level 0 and progress 35 go to level 1 with 25,
		// then to level 2 with 5, and stop.
		while (skill.curLevel + 1 < skill.data.bonuses.Length && skill.curLevel < skill.data.trainingTimes.Length &&
			   skill.curProgress >= skill.data.trainingTimes[skill.curLevel])
		{
			skill.curProgress -= skill.data.trainingTimes[skill.curLevel];
			skill.curLevel++;
		}

		// At the top level, progress is reset to 0.
		if (skill.curLevel + 1 >= skill.data.bonuses.Length)
		{
			skill.curProgress = 0;
		}
	}

	public void Save(BinaryWriter _writer)
	{
		_writer.Write(id);
		_writer.Write(enabled);
		_writer.Write(isFemale);
		_writer.Write(nameIndex);
		_writer.Write(hairSpriteIndex);
		_writer.Write(faceSpriteIndex);
		_writer.Write(healRate);
		_writer.Write(maxHealth);
		_writer.Write(health);

		_writer.Write(skills.Length);
		for (int i = 0; i < skills.Length; ++i)
		{
			_writer.Write(skills[i].curLevel);
			_writer.Write(skills[i].curProgress);
			_writer.Write(lastDisplayedSkillLevel[i]);
		}
	}

	public void Load(BinaryReader _reader)
	{
		id = _reader.ReadInt32();
		enabled = _reader.ReadBoolean();
		isFemale = _reader.ReadBoolean();
		nameIndex = _reader.ReadInt32();
		hairSpriteIndex = _reader.ReadInt32();
		faceSpriteIndex = _reader.ReadInt32();
		healRate = _reader.ReadSingle();
		maxHealth = _reader.ReadInt32();
		health = _reader.ReadSingle();

		// skills must already be set up. The seen levels are rebuilt to match its length.
		lastDisplayedSkillLevel = new int[skills.Length];
		int count = _reader.ReadInt32();
		for (int i = 0; i < count; ++i)
		{
			int level = _reader.ReadInt32();
			int progress = _reader.ReadInt32();
			int seen = _reader.ReadInt32();

			// Entries beyond the current skills are still read, so the stream stays aligned, and
			// are then dropped.
			if (i < skills.Length)
			{
				skills[i].curLevel = level;
				skills[i].curProgress = progress;
				lastDisplayedSkillLevel[i] = seen;
			}
		}
	}
}
