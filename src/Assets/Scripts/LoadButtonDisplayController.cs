/*
 * Creates one button for each LoadParameters child whose baseAvailableIn matches the stored
 * current_base value, stacking the buttons 150 units apart. The buttons stay hidden until
 * ToggleDisplay is called. Pressing a button builds that base and toggles the list closed again.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadButtonDisplayController : MonoBehaviour 
{
	// OVERLAY DISPLAYS ========================================================================================
	public GameObject parametersRoot;
	public GameObject buttonPrefab;
	public GameObject buttonParent;

	// MISC DATA ===============================================================================================
	private LoadParameters[] parameters;
	private bool isShowing;
	


	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start() 
	{
		parameters = parametersRoot.GetComponentsInChildren<LoadParameters>();
		
		int currentBase = 0;
		// A missing or unparsable value leaves currentBase at 0.
		int.TryParse(SecurePlayerPrefs.GetString("current_base"), out currentBase);
		
		Button button = null;
		RectTransform rect = null;
		
		int index = 0;

		for (int i = 0; i < parameters.Length; i++)
		{
			if (parameters[i].baseAvailableIn == currentBase)
			{
				button = Instantiate(buttonPrefab).GetComponent<Button>();
				// Copied to a local so that each listener keeps its own index instead of sharing
				// the loop variable.
				int parameterIndex = i;
				button.onClick.AddListener(() => 
				{
					LoadParams(parameterIndex);
				});
				button.transform.SetParent(buttonParent.transform, false);
				button.GetComponentInChildren<Text>().text = parameters[i].name;
				
				rect = button.GetComponent<RectTransform>();
				// index counts only matching buttons, so there are no gaps: the buttons sit at y
				// 20, 170, 320 and so on.
				rect.anchoredPosition = new Vector2(0, (150 * index + 20));

				index++;
			}
		}
		
		isShowing = false;
		buttonParent.SetActive(false);
	}
	


	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update() 
	{
		
	}



	public void LoadParams(int _index)
	{
		// An out-of-range index builds nothing, but the list still toggles.
		if (_index >= 0 && _index < parameters.Length)
		{
			parameters[_index].BuildBasicBase();
		}

		ToggleDisplay();
	}

	public void ToggleDisplay()
	{
		isShowing = !isShowing;
		buttonParent.SetActive(isShowing);
	}
}
