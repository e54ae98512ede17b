using UnityEngine;
using System.IO;

/// <summary>
/// A system of the base that is saved with it and catches up on the time that passed while the game was closed.
/// </summary>
public class ManagerBase : MonoBehaviour, IDataHandler, IPersistentSystem
{
	protected bool isInitialized;



	// DATA HANDLER ============================================================================================
	public virtual void InitializeValues()
	{
		isInitialized = true;
	}

	public virtual void Save(BinaryWriter _writer)
	{
	}

	public virtual void Load(BinaryReader _reader)
	{
		isInitialized = true;
	}

	public virtual void Reset()
	{
		isInitialized = false;
	}



	// PERSISTENT SYSTEM =======================================================================================
	public virtual void ResolvePassedTime(float _deltaTime)
	{
	}
}
