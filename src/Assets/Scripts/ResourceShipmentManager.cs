/*
 * Shipments are kept in memory and written to one file together with a UTC timestamp. Initialize
 * runs lazily from every entry point and subtracts the time that has passed since that timestamp.
 * Update counts each shipment down and delivers arrivals into the planet view's
 * ResourceControllers, then writes both the base saves and the shipment file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Resource shipments under way between bases. Each arrives after its time, also counting the time the game
/// spent closed or inside a base, and adds its load to the receiving base; a danger route may lose its load.
/// </summary>
public class ResourceShipmentManager : MonoBehaviour
{
	public const string SAVE_FILE = "/shipments.save";

	/// <summary>
	/// Whether a danger shipment is lost is decided once, at dispatch, and the outcome is saved
	/// with it.
	/// </summary>
	public float dangerLossChance = 0.25f;

	private class Shipment
	{
		public float remainingTime;
		public int from;
		public int to;
		public int metal;
		public int silica;
		public int deuterium;
		public int food;
		public bool isLost;
	}

	private List<Shipment> shipments;
	private string filePath;



	void Start()
	{
		Initialize();
	}

	void Update()
	{
		Initialize();
		bool arrived = false;
		// Iterating backwards lets RemoveAt drop delivered shipments without skipping the next
		// one.
		for (int i = shipments.Count - 1; i >= 0; i--)
		{
			// Unscaled time keeps shipments moving while the game is paused.
			shipments[i].remainingTime -= Time.unscaledDeltaTime;
			if (shipments[i].remainingTime <= 0f)
			{
				Deliver(shipments[i]);
				shipments.RemoveAt(i);
				arrived = true;
			}
		}

		if (arrived)
		{
			// The base saves are rewritten so delivered resources survive; a shipment that arrived
			// while the game was closed is delivered on the first Update.
			FindObjectOfType<PlanetViewController>().SaveResourceControllers();
			SaveShipments();
		}
	}

	void OnDestroy()
	{
		if (shipments != null)
		{
			SaveShipments();
		}
	}

	void OnApplicationFocus(bool _hasFocus)
	{
		if (!_hasFocus && shipments != null)
		{
			// Saving on focus loss stores the remaining times with a fresh timestamp, so time
			// spent away is subtracted on the next load.
			SaveShipments();
		}
	}



	// SHIPMENTS ===============================================================================================
	public bool IsBaseShipping(int _base)
	{
		Initialize();
		for (int i = 0; i < shipments.Count; i++)
		{
			// Only the sending side counts; a base that is only receiving is not shipping.
			if (shipments[i].from == _base)
			{
				return true;
			}
		}
		return false;
	}

	public void AddShipment(float _seconds, int _from, int _to, int _metal, int _silica, int _deuterium, int _food, bool _isDanger)
	{
		Initialize();
		Shipment shipment = new Shipment();
		shipment.remainingTime = _seconds;
		shipment.from = _from;
		shipment.to = _to;
		shipment.metal = _metal;
		shipment.silica = _silica;
		shipment.deuterium = _deuterium;
		shipment.food = _food;
		shipment.isLost = _isDanger && UnityEngine.Random.Range(0f, 1f) < dangerLossChance;
		shipments.Add(shipment);
		SaveShipments();
	}

	private void Deliver(Shipment _shipment)
	{
		if (_shipment.isLost)
		{
			// A lost shipment still travels its full time and counts as shipping until it arrives,
			// but adds nothing.
			return;
		}

		ResourceController receiver = FindObjectOfType<PlanetViewController>().baseResourceControllers[_shipment.to];
		// The cap is ignored, so the whole load is kept even above the receiver's cap.
		receiver.ModResource(ResourceType.METAL, _shipment.metal, false);
		receiver.ModResource(ResourceType.SILICA, _shipment.silica, false);
		receiver.ModResource(ResourceType.DEUTERIUM, _shipment.deuterium, false);
		receiver.ModResource(ResourceType.FOODWATER, _shipment.food, false);
	}



	// SAVE/LOAD ===============================================================================================
	private void Initialize()
	{
		if (shipments != null)
		{
			return;
		}

		shipments = new List<Shipment>();
		filePath = Application.persistentDataPath + SAVE_FILE;
		if (!File.Exists(filePath))
		{
			return;
		}

		using (BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open)))
		{
			// Seconds elapsed since the file was written; e.g. a shipment saved with 300 s left,
			// read 120 s later, starts at 180.
			float passed = (float)(DateTime.UtcNow - new DateTime(reader.ReadInt64(), DateTimeKind.Utc)).TotalSeconds;
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				Shipment shipment = new Shipment();
				// Negative elapsed time, from a clock set backwards, is clamped to 0 so remaining
				// time never grows.
				shipment.remainingTime = reader.ReadSingle() - Mathf.Max(0f, passed);
				shipment.from = reader.ReadInt32();
				shipment.to = reader.ReadInt32();
				shipment.metal = reader.ReadInt32();
				shipment.silica = reader.ReadInt32();
				shipment.deuterium = reader.ReadInt32();
				shipment.food = reader.ReadInt32();
				shipment.isLost = reader.ReadBoolean();
				shipments.Add(shipment);
			}
		}
	}

	private void SaveShipments()
	{
		// The write order must match the read order in Initialize: timestamp, count, then each
		// shipment's fields.
		using (BinaryWriter writer = new BinaryWriter(File.Open(filePath, FileMode.Create)))
		{
			writer.Write(DateTime.UtcNow.Ticks);
			writer.Write(shipments.Count);
			for (int i = 0; i < shipments.Count; i++)
			{
				writer.Write(shipments[i].remainingTime);
				writer.Write(shipments[i].from);
				writer.Write(shipments[i].to);
				writer.Write(shipments[i].metal);
				writer.Write(shipments[i].silica);
				writer.Write(shipments[i].deuterium);
				writer.Write(shipments[i].food);
				writer.Write(shipments[i].isLost);
			}
		}
	}
}
