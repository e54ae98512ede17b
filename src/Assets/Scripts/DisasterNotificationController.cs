using UnityEngine;
using UnityEngine.UI;

public class DisasterNotificationController : MonoBehaviour
{
	// OVERLAY DISPLAYS ========================================================================================
	public Image fill;
	public Text timeLabel;

	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start()
	{

	}



	/// <summary>
	/// Called when the component is being initialized
	/// </summary>
	void Awake()
	{
		fill.fillAmount = 0;
	}



	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update()
	{

	}


	// MISC METHODS ============================================================================================
	public void SetProgress(float _progress)
	{
		fill.fillAmount = _progress;
	}
}
