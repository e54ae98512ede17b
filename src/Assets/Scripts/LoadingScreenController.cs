using UnityEngine;

public class LoadingScreenController : MonoBehaviour 
{
	// SCRIPT REFERENCES =======================================================================================
	private UIController uiController;



	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start() 
	{
		uiController = FindObjectOfType<UIController>();
	}
	
	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update() 
	{
		
	}

	// MISC METHODS ============================================================================================
    public void Show()
    {
        uiController.ShowStateAsOverlay("LoadingScreen");
    }
    
    public void Hide()
    {
        uiController.HideOverlay("LoadingScreen");
    }
}
