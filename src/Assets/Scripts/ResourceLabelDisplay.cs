using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A label showing one of a base's resources as "count/cap".
/// </summary>
public class ResourceLabelDisplay : MonoBehaviour
{
	public ResourceType type;
	public Text label;

	private ResourceController resources;

	void Start()
	{
		if (resources == null)
		{
			resources = FindObjectOfType<ResourceController>();
		}
	}

	void Update()
	{
		if (resources != null)
		{
			label.text = string.Empty + resources.GetCurResourceCount(type) + "/" + resources.GetMaxResourceCount(type);
		}
	}

	public void SetResourceController(ResourceController _resources)
	{
		resources = _resources;
		Update();
	}
}
