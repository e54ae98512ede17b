using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar showing how full one of a base's resources is.
/// </summary>
public class ResourceBarDisplay : MonoBehaviour
{
	public ResourceType type;
	public Image fill;

	private ResourceController resources;

	void Update()
	{
		if (resources != null)
		{
			int max = resources.GetMaxResourceCount(type);
			fill.fillAmount = max > 0 ? Mathf.Clamp01(resources.GetCurResourceCount(type) / (float)max) : 0f;
		}
	}

	public void SetResourceController(ResourceController _resources)
	{
		resources = _resources;
		Update();
	}
}
