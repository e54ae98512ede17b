/*
 * Runs the main menu. Start shows either the language picker or the default buttons, depending on
 * whether a "language" key is saved. Update keeps the Continue button in step with
 * BaseManager.SaveExists and loads scene 1 once the update check started by ContinueGame finishes.
 * New-game paths go through EraseData, which can defer to a confirm window; the stored
 * onEraseConfirm delegate is later called by ConfirmDelete or CancelDelete.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour 
{
	// OVERLAY DISPLAYS ========================================================================================
	public GameObject languageButtons;
	public GameObject defaultButtons;
	public GameObject continueButton;
	public GameObject confirmDeleteWindow;
	public GameObject restorePurchasesButton;
	public Text confirmLabel;

	// SCRIPT REFERENCES =======================================================================================
	private UpdateManager updateManager;
	private LanguageManager languageManager;

	// MISC DATA ===============================================================================================
	private bool isUpdating;
	/// <summary>
	/// Pending action for the confirm window; it is cleared once ConfirmDelete or CancelDelete
	/// invokes it.
	/// </summary>
	private OnEraseConfirmAction onEraseConfirm;
	private string englishConfirm = "This will erase the current save data on this device." + 
								  	"Do you want to continue?";
	private string frenchConfirm = "Cette évaluation effacera les données actuellement sauvegardées sur cet appareil. Souhaitez-vous continuer?";
	


	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start() 
	{
		updateManager = FindObjectOfType<UpdateManager>();
		languageManager = FindObjectOfType<LanguageManager>();

		// A saved language key means the language was already chosen, so the picker is skipped.
		if (SecurePlayerPrefs.HasKey("language"))
		{
			languageButtons.SetActive(false);
			defaultButtons.SetActive(true);
		}
		else
		{
			languageButtons.SetActive(true);
			defaultButtons.SetActive(false);
		}
		
		if (GoogleAnalyticsV4.instance != null) {
			GoogleAnalyticsV4.instance.LogScreen("Main Menu");
		}

		restorePurchasesButton.SetActive(false);
	}
	
	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update() 
	{
		// isUpdating is set only by ContinueGame, so the update manager is not polled before then.
		if (isUpdating)
		{
			if (updateManager.IsFinished())
			{
				SceneManager.LoadScene(1);
			}
		}
		
		// Checked every frame so the button follows saves being created or erased; it is toggled
		// only when its state differs.
		bool saveExists = BaseManager.SaveExists();
		
		if (continueButton.activeSelf == false && saveExists == true)
		{
			continueButton.SetActive(true);
		}
		else if (continueButton.activeSelf == true && saveExists == false)
		{
			continueButton.SetActive(false);
		}
	}
	


	// MISC METHODS ============================================================================================
	public bool EraseData(bool _confirm)
	{
		// For example, StartNewGame(true) with a save shows the window and returns false with
		// nothing erased; with no save, or with _confirm false, the erase runs at once and returns
		// true.
		if (_confirm == true && BaseManager.SaveExists() == true)
		{
			confirmLabel.text = languageManager.IsFrench() == true ? frenchConfirm : englishConfirm;
			confirmDeleteWindow.SetActive(true);

			return false;
		}

		SecurePlayerPrefs.DeleteKey("tutorial_finished");
		SecurePlayerPrefs.Save();
		BaseManager.ClearBases();

		// The ads-removed flag is read before ClearData and written back afterwards, so it
		// survives the wipe.
		bool hasRemovedAds = GlobalEventManager.HasRemovedAds();
		GlobalEventManager.ClearData();
		GlobalEventManager.SetAdsRemoved(hasRemovedAds);

		GlobalEventManager globalEventManager = FindObjectOfType<GlobalEventManager>();

		if (globalEventManager != null)
		{
			globalEventManager.Initialize();
		}

		return true;
	}

	public void Erase()
	{
		// Passes false, so this bypasses the confirm window.
		EraseData(false);
	}

	public void ForceStartNewGame(bool _confirmed)
	{
		if (_confirmed == true)
		{
			StartNewGame(false);
		}
	}

	public void StartNewGame(bool _confirm)
	{
		// Set before EraseData so that a confirm from the window reruns this method with false and
		// the erase goes ahead.
		onEraseConfirm = new OnEraseConfirmAction(ForceStartNewGame);

		if (EraseData(_confirm) == true)
		{
			SecurePlayerPrefs.Save();
			ContinueGame();
		}
	}

	public void ForceStartNewGame_NoTutorial(bool _confirmed)
	{
		if (_confirmed == true)
		{
			StartNewGame_NoTutorial(false);
		}
	}

	public void StartNewGame_NoTutorial(bool _confirm)
	{
		onEraseConfirm = new OnEraseConfirmAction(ForceStartNewGame_NoTutorial);

		if (EraseData(_confirm) == true)
		{
			// EraseData deleted this key, so setting it again marks the tutorial as done for the
			// new game.
			SecurePlayerPrefs.SetInt("tutorial_finished", 1);
			SecurePlayerPrefs.Save();
			ContinueGame();
		}
	}
	
	public void ContinueGame()
	{
		isUpdating = true;
		updateManager.CheckForUpdate();
	}

	public void ShowDefaultButtons()
	{
		languageButtons.SetActive(false);
		defaultButtons.SetActive(true);
	}

	public void ConfirmDelete()
	{
		if (onEraseConfirm != null)
		{
			// With true, the Force variants rerun their new-game method without confirmation.
			onEraseConfirm(true);
			onEraseConfirm = null;
		}

		confirmDeleteWindow.SetActive(false);
	}

	public void CancelDelete()
	{
		confirmDeleteWindow.SetActive(false);

		if (onEraseConfirm != null)
		{
			// With false, the Force variants do nothing, so the data is kept.
			onEraseConfirm(false);
			onEraseConfirm = null;
		}
	}

	/// <summary>
	/// The window opens with whatever text confirmLabel last held; this method doesn't set it.
	/// </summary>
	public void ShowConfirmWindow(OnEraseConfirmAction _action)
	{
		confirmDeleteWindow.SetActive(true);
		onEraseConfirm = _action;
	}
}
