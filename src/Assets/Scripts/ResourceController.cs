using UnityEngine;
using System.IO;

/// <summary>
/// A base's stockpile: for each resource a current count, a cap and the count its buildings need.
/// </summary>
public class ResourceController : MonoBehaviour, IDataHandler
{
	// STARTING VALUES =========================================================================================
	public int[] startingCounts = new int[0];
	public int[] startingCaps = new int[0];

	// MISC DATA ===============================================================================================
	private int[] counts;
	private int[] caps;
	private int[] idealCounts;

	private static readonly int NUM_TYPES = System.Enum.GetValues(typeof(ResourceType)).Length;



	void Awake()
	{
		if (counts == null)
		{
			InitializeValues();
		}
	}



	// DATA HANDLER ============================================================================================
	public void InitializeValues()
	{
		counts = new int[NUM_TYPES];
		caps = new int[NUM_TYPES];
		idealCounts = new int[NUM_TYPES];

		for (int i = 0; i < NUM_TYPES; i++)
		{
			counts[i] = i < startingCounts.Length ? startingCounts[i] : 0;
			caps[i] = i < startingCaps.Length ? startingCaps[i] : 0;
		}
	}

	public void Save(BinaryWriter _writer)
	{
		_writer.Write(NUM_TYPES);

		for (int i = 0; i < NUM_TYPES; i++)
		{
			_writer.Write(counts[i]);
			_writer.Write(caps[i]);
			_writer.Write(idealCounts[i]);
		}
	}

	public void Load(BinaryReader _reader)
	{
		InitializeValues();
		int numTypes = _reader.ReadInt32();

		for (int i = 0; i < numTypes; i++)
		{
			counts[i] = _reader.ReadInt32();
			caps[i] = _reader.ReadInt32();
			idealCounts[i] = _reader.ReadInt32();
		}
	}

	public void Reset()
	{
		InitializeValues();
	}



	// RESOURCES ===============================================================================================
	/// <summary>
	/// The count of a resource; with _minusIdeal, what is left over once the buildings' needs are met.
	/// </summary>
	public int GetCurResourceCount(ResourceType _type, bool _minusIdeal = false)
	{
		return counts[(int)_type] - (_minusIdeal ? idealCounts[(int)_type] : 0);
	}

	public int GetMaxResourceCount(ResourceType _type)
	{
		return caps[(int)_type];
	}

	/// <summary>
	/// Adds to (or takes from) a resource, never below zero; with _limitToCap the count stops at the cap,
	/// without it (rewards and shipments) the whole amount is kept.
	/// </summary>
	public void ModResource(ResourceType _type, int _amount, bool _limitToCap = true)
	{
		int count = Mathf.Max(0, counts[(int)_type] + _amount);

		if (_limitToCap && _amount > 0)
		{
			count = Mathf.Max(Mathf.Min(count, caps[(int)_type]), counts[(int)_type]);
		}

		counts[(int)_type] = count;
	}

	public void SetResource(ResourceType _type, int _amount)
	{
		counts[(int)_type] = Mathf.Max(0, _amount);
	}

	public void ModResourceCap(ResourceType _type, int _amount)
	{
		caps[(int)_type] = Mathf.Max(0, caps[(int)_type] + _amount);
	}

	public void SetResourceCap(ResourceType _type, int _amount)
	{
		caps[(int)_type] = Mathf.Max(0, _amount);
	}

	public void SetIdealResourceCount(ResourceType _type, int _amount)
	{
		idealCounts[(int)_type] = _amount;
	}

	/// <summary>
	/// How well the colonists live, as a factor on what the buildings produce: 1 with one unit of food and water
	/// for each colonist, down to 0.5 with none and up to 1.5 with twice as much.
	/// </summary>
	public float GetHappinessBonus()
	{
		int population = counts[(int)ResourceType.POPULATION];

		if (population <= 0)
		{
			return 1f;
		}

		float foodPerColonist = Mathf.Clamp(counts[(int)ResourceType.FOODWATER] / (float)population, 0f, 2f);
		return 0.5f + foodPerColonist * 0.5f;
	}
}
