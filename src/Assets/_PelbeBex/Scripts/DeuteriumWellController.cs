/*
 * Tracks a well's deuterium stock. Emptying it through TakeDeuterium disables the POIController on
 * the same object. While the stock is zero, Update counts recharge time, and after
 * rechargeDuration seconds it refills to maxDeuterium and re-enables the POI. Save and Load handle
 * the count and then the elapsed time, in that order.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// A deuterium well on the map: rovers draw its deuterium; once dry its POI is off until it has refilled.
/// </summary>
public class DeuteriumWellController : MonoBehaviour {
	public int maxDeuterium = 100;
	public float rechargeDuration = 600f;

	// MISC DATA ===============================================================================================
	private int deuteriumCount;
	private float elapsedRechargeTime;
	private POIController poi;



	void Awake() {
		poi = GetComponent<POIController>();
		deuteriumCount = maxDeuterium;
	}

	void Update() {
		if (deuteriumCount > 0) {
			return;
		}

		elapsedRechargeTime += Time.deltaTime;

		if (elapsedRechargeTime >= rechargeDuration) {
			deuteriumCount = maxDeuterium;
			elapsedRechargeTime = 0f;
			poi.enabled = true;
		}
	}



	// MISC METHODS ============================================================================================
	public int GetDeuteriumCount() {
		return deuteriumCount;
	}

	public int TakeDeuterium(int _amount) {
		// The clamp caps a draw at what is left and turns a negative request into zero: asking for
		// 30 from 20 takes 20 and empties the well.
		int taken = Mathf.Clamp(_amount, 0, deuteriumCount);
		deuteriumCount -= taken;

		// This also runs on a call made while the well is already dry, so such a call takes
		// nothing and restarts the recharge from zero.
		if (deuteriumCount == 0) {
			elapsedRechargeTime = 0f;
			poi.enabled = false;
		}

		return taken;
	}

	public string GetRemainingTime() {
		return Utility.SecondsToTimeString(rechargeDuration - elapsedRechargeTime, true);
	}



	// SAVE/LOAD ===============================================================================================
	public void Save(BinaryWriter _writer) {
		_writer.Write(deuteriumCount);
		_writer.Write(elapsedRechargeTime);
	}

	public void Load(BinaryReader _reader) {
		deuteriumCount = _reader.ReadInt32();
		elapsedRechargeTime = _reader.ReadSingle();
		poi.enabled = deuteriumCount > 0;
	}
}
