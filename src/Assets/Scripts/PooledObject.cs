using UnityEngine;

/// <summary>
/// An object handed out by an ObjectPool, which takes it back when it is no longer needed.
/// </summary>
public class PooledObject : MonoBehaviour
{
	public ObjectPool pool;



	// MISC METHODS ============================================================================================
	public void ReturnToPool()
	{
		pool.ReturnObjectToPool(this);
	}
}
