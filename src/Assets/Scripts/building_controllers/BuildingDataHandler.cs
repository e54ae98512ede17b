using UnityEngine;
using UnityEngine.UI;
using System.IO;

/// <summary>
/// Every hook below defaults to doing nothing, so subclasses override only what they need.
/// </summary>
public abstract class BuildingDataHandler : MonoBehaviour, IDataHandler {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public virtual void OnDataSet() {}

	public virtual void InitializeValues() {}

	public virtual void Save(BinaryWriter _writer) {}

	public virtual void Load(BinaryReader _reader) {}

	public virtual void Reset() {}
	
	public virtual void ResolvePassedTime(float _deltaTime) {}
}
