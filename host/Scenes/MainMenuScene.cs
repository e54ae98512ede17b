using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene 0: the main menu.
/// </summary>
public static class MainMenuScene
{
	const string ENGLISH_CREDITS = "MARS COLONY\n\nDesign and code: Pelbe Bex\nArt: Norle Nia\nMusic: Obve Vel\n\nThank you for playing!";
	const string FRENCH_CREDITS = "MARS COLONY\n\nConception et code : Pelbe Bex\nArt : Norle Nia\nMusique : Obve Vel\n\nMerci d'avoir joué !";

	public static void Build()
	{
		SceneKit.MainCamera();
		new GameObject("LanguageManager").AddComponent<LanguageManager>();
		new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();

		Transform canvas = SceneKit.Obj("Canvas").transform;
		UIController uiController = SceneKit.Add<UIController>("UIController", canvas);
		uiController.startOverlays = new UIState[0];

		// Menu buttons
		MainMenuController menu = SceneKit.Add<MainMenuController>("MainMenu", canvas);
		menu.languageButtons.AddComponent<LanguageChooser>();
		SceneKit.Label("English", menu.languageButtons.transform, "English");
		SceneKit.Label("Francais", menu.languageButtons.transform, "Français");
		SceneKit.Label("NewGame", menu.defaultButtons.transform, "New Game");
		SceneKit.Label("Credits", menu.defaultButtons.transform, "Credits");
		SceneKit.Label("Label", menu.continueButton.transform, "Continue");
		menu.continueButton.SetActive(false);
		menu.confirmLabel.transform.SetParent(menu.confirmDeleteWindow.transform, false);
		menu.confirmDeleteWindow.SetActive(false);
		SceneKit.Label("Label", menu.restorePurchasesButton.transform, "Restore Purchases");

		LanguageChooser chooser = menu.languageButtons.GetComponent<LanguageChooser>();
		chooser.activeColour = Color.white;
		chooser.idleColour = Color.grey;
		chooser.englishBG = new Sprite { name = "english_bg" };
		chooser.frenchBG = new Sprite { name = "french_bg" };

		SceneKit.Add<VersionDisplay>("Version", canvas);

		// Content update check
		UpdateManager updateManager = SceneKit.Add<UpdateManager>("UpdateManager", canvas);
		updateManager.checkOnStart = false;
		updateManager.updateServerURL = SceneKit.ServerAddress + "/update/check";
		updateManager.updateServerPaths = new string[] { SceneKit.ServerAddress + "/update/data.save" };
		updateManager.localFilePaths = new string[] { "/data.save" };
		SceneKit.Label("Label", updateManager.updateDisplay.transform, "Checking for updates...");
		updateManager.updateProgressBar.transform.SetParent(updateManager.updateDisplay.transform, false);
		updateManager.updateDisplay.SetActive(false);

		// Credits overlay
		UIState credits = SceneKit.State("Credits", canvas);
		CreditsController creditsController = credits.gameObject.AddComponent<CreditsController>();
		creditsController.scrollSpeed = 60f;
		creditsController.creditsScroll.SetParent(credits.display.transform, false);
		creditsController.englishText.transform.SetParent(creditsController.creditsScroll, false);
		creditsController.frenchText.transform.SetParent(creditsController.creditsScroll, false);
		creditsController.englishText.AddComponent<Text>().text = ENGLISH_CREDITS;
		creditsController.frenchText.AddComponent<Text>().text = FRENCH_CREDITS;

		// Loading screen overlay
		UIState loading = SceneKit.State("LoadingScreen", canvas);
		loading.gameObject.AddComponent<LoadingScreenController>();
		SceneKit.Label("Label", loading.display.transform, "Loading...");

		// Services: the comeback reminder, the rating prompt and the analytics session
		NotificationManager notifications = new GameObject("NotificationManager").AddComponent<NotificationManager>();
		notifications.frenchTitle = "Revenez vite, Commandant !";
		notifications.frenchBody = "Votre base a besoin de vous !";
		new GameObject("PelbeBexSprout").AddComponent<PelbeBexSprout>();
		RateApp rateApp = SceneKit.Add<RateApp>("RateApp", canvas);
		rateApp.promptDisplay.transform.SetParent(rateApp.transform, false);
		SceneKit.Label("Question", rateApp.promptDisplay.transform, "Enjoying Mars Colony? Please rate it!");
		SceneKit.Label("Rate", rateApp.promptDisplay.transform, "Rate");
		SceneKit.Label("Later", rateApp.promptDisplay.transform, "Later");
		SceneKit.Label("Never", rateApp.promptDisplay.transform, "No thanks");
		rateApp.promptDisplay.SetActive(false);
	}
}
