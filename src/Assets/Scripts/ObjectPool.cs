/*
 * Hands out GameObjects by prefab name. It first takes a returned object from that name's free
 * list, or else makes a new instance of the matching prefab, names it after the prefab and gives
 * it a PooledObject that points back here. ReturnObjectToPool deactivates the object, parents it
 * under the pool and files it by name. Naming new instances after the prefab is what brings them
 * back under the same key.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Hands out copies of its prefabs by name, reusing the ones that were given back.
/// </summary>
public class ObjectPool : MonoBehaviour
{
	public GameObject[] prefabs = new GameObject[0];

	// MISC DATA ===============================================================================================
	private Dictionary<string, List<PooledObject>> freeObjects = new Dictionary<string, List<PooledObject>>();



	// MISC METHODS ============================================================================================
	public GameObject GetObjectOfType(string _prefabName)
	{
		List<PooledObject> free;

		if (freeObjects.TryGetValue(_prefabName, out free) && free.Count > 0)
		{
			// Takes the most recently returned object from the end of the list, so the list does
			// not shift.
			PooledObject pooled = free[free.Count - 1];
			free.RemoveAt(free.Count - 1);
			pooled.gameObject.SetActive(true);
			return pooled.gameObject;
		}

		for (int i = 0; i < prefabs.Length; i++)
		{
			if (prefabs[i].name == _prefabName)
			{
				GameObject newObject = Instantiate(prefabs[i]);
				newObject.name = _prefabName;
				PooledObject pooledObject = newObject.GetComponent<PooledObject>();

				if (pooledObject == null)
				{
					pooledObject = newObject.AddComponent<PooledObject>();
				}

				pooledObject.pool = this;
				newObject.SetActive(true);
				return newObject;
			}
		}

		Debug.LogWarning("No pooled prefab named " + _prefabName);
		// An unknown name yields null, which callers must handle.
		return null;
	}

	public void ReturnObjectToPool(PooledObject _object)
	{
		List<PooledObject> free;

		if (!freeObjects.TryGetValue(_object.name, out free))
		{
			free = new List<PooledObject>();
			freeObjects.Add(_object.name, free);
		}

		// A second return of the same object is ignored, so it cannot be handed out twice.
		if (!free.Contains(_object))
		{
			_object.gameObject.SetActive(false);
			_object.transform.SetParent(transform, false);
			free.Add(_object);
		}
	}
}
