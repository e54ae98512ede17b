using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity still calls the empty Update every frame while this component is enabled.
/// </summary>
public class SproutUserManager : MonoBehaviour 
{
	private SproutServerManager serverManager;

	// Use this for initialization
	void Start () {}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
