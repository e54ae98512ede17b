/*
 * Builds the main menu's objects in code: the language and menu managers, the menu buttons, the
 * update check, the credits and loading overlays, the reminder and rating services, then the
 * online account panels and the store. Most labels are created first as named Text children, and
 * buttons are attached to them afterwards by looking them up by name, so a label's name and its
 * later Find call must match. BuildOnline runs before BuildStore, and the English–French
 * translation pass runs last so that it sees every label already made.
 */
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
		// The camera and the two managers are plain objects outside the canvas, so nothing laid
		// out under the canvas affects them.
		SceneKit.MainCamera();
		new GameObject("LanguageManager").AddComponent<LanguageManager>();
		new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();

		Transform canvas = SceneKit.Obj("Canvas").transform;
		UIController uiController = SceneKit.Add<UIController>("UIController", canvas);
		// An empty overlay list means the menu starts with no overlay open.
		uiController.startOverlays = new UIState[0];

		// Menu buttons
		MainMenuController menu = SceneKit.Add<MainMenuController>("MainMenu", canvas);
		// The chooser is added here and read back below with GetComponent, so the two must stay on
		// the same languageButtons object.
		menu.languageButtons.AddComponent<LanguageChooser>();
		// Each label's object name is what the wiring section passes to Find, so "English" here
		// must match Find("English") there.
		SceneKit.Label("English", menu.languageButtons.transform, "English");
		SceneKit.Label("Francais", menu.languageButtons.transform, "Français");
		SceneKit.Label("NewGame", menu.defaultButtons.transform, "New Game");
		SceneKit.Label("NewGameNoTutorial", menu.defaultButtons.transform, "New Game without the tutorial");
		SceneKit.Label("Credits", menu.defaultButtons.transform, "Credits");
		SceneKit.Label("Erase", menu.defaultButtons.transform, "Erase");
		// The continue button starts hidden; its label is named "Label", and the button itself is
		// wired below through continueButton.transform rather than by name.
		SceneKit.Label("Label", menu.continueButton.transform, "Continue");
		menu.continueButton.SetActive(false);
		// Moving the confirm label under the delete window means hiding the window also hides its
		// label.
		menu.confirmLabel.transform.SetParent(menu.confirmDeleteWindow.transform, false);
		SceneKit.Label("Confirm", menu.confirmDeleteWindow.transform, "Yes");
		SceneKit.Label("Cancel", menu.confirmDeleteWindow.transform, "No");
		menu.confirmDeleteWindow.SetActive(false);
		SceneKit.Label("Label", menu.restorePurchasesButton.transform, "Restore Purchases");

		LanguageChooser chooser = menu.languageButtons.GetComponent<LanguageChooser>();
		chooser.activeColour = Color.white;
		chooser.idleColour = Color.grey;
		// These sprites carry only a name and no texture data.
		chooser.englishBG = new Sprite { name = "english_bg" };
		chooser.frenchBG = new Sprite { name = "french_bg" };

		SceneKit.Add<VersionDisplay>("Version", canvas);

		// Content update check
		UpdateManager updateManager = SceneKit.Add<UpdateManager>("UpdateManager", canvas);
		// With checkOnStart off, the update manager does not check by itself when the scene
		// starts.
		updateManager.checkOnStart = false;
		// Both addresses are built from SceneKit.ServerAddress, so pointing MARS_COLONY_SERVER
		// elsewhere moves the update check as well.
		updateManager.updateServerURL = SceneKit.ServerAddress + "/update/check";
		updateManager.updateServerPaths = new string[] { SceneKit.ServerAddress + "/update/data.save" };
		// The server path array and the local path array each hold one entry.
		updateManager.localFilePaths = new string[] { "/data.save" };
		SceneKit.Label("Label", updateManager.updateDisplay.transform, "Checking for updates...");
		// The progress bar sits under the update display, so hiding that display also hides the
		// bar.
		updateManager.updateProgressBar.transform.SetParent(updateManager.updateDisplay.transform, false);
		updateManager.updateDisplay.SetActive(false);

		// Credits overlay
		UIState credits = SceneKit.State("Credits", canvas);
		CreditsController creditsController = credits.gameObject.AddComponent<CreditsController>();
		creditsController.scrollSpeed = 60f;
		// The scroll is nested under the state's display, and both language texts are nested under
		// the scroll, so scrolling moves both texts together.
		creditsController.creditsScroll.SetParent(credits.display.transform, false);
		creditsController.englishText.transform.SetParent(creditsController.creditsScroll, false);
		creditsController.frenchText.transform.SetParent(creditsController.creditsScroll, false);
		creditsController.englishText.AddComponent<Text>().text = ENGLISH_CREDITS;
		creditsController.frenchText.AddComponent<Text>().text = FRENCH_CREDITS;
		// The close button calls Hide on the credits controller, while the Credits menu button
		// below calls ShowCredits.
		SceneKit.Add<Button>("CloseButton", credits.display.transform).onClick.AddPersistentListener(creditsController, "Hide");

		// Loading screen overlay
		UIState loading = SceneKit.State("LoadingScreen", canvas);
		// The loading state only gets its controller and a "Loading..." label; its translation is
		// picked up by the pass at the end.
		loading.gameObject.AddComponent<LoadingScreenController>();
		SceneKit.Label("Label", loading.display.transform, "Loading...");

		// Services: the comeback reminder, the rating prompt and the analytics session
		NotificationManager notifications = new GameObject("NotificationManager").AddComponent<NotificationManager>();
		notifications.frenchTitle = "Revenez vite, Commandant !";
		notifications.frenchBody = "Votre base a besoin de vous !";
		RateApp rateApp = SceneKit.Add<RateApp>("RateApp", canvas);
		// The rating prompt is reparented under the RateApp object, and its four labels are found
		// by name further down.
		rateApp.promptDisplay.transform.SetParent(rateApp.transform, false);
		SceneKit.Label("Question", rateApp.promptDisplay.transform, "Enjoying Mars Colony? Please rate it!");
		SceneKit.Label("Rate", rateApp.promptDisplay.transform, "Rate");
		SceneKit.Label("Later", rateApp.promptDisplay.transform, "Later");
		SceneKit.Label("Never", rateApp.promptDisplay.transform, "No thanks");
		rateApp.promptDisplay.SetActive(false);

		// The labels the player taps
		Button english = menu.languageButtons.transform.Find("English").gameObject.AddComponent<Button>();
		english.onClick.AddPersistentListener(chooser, "SetToEnglish");
		english.onClick.AddPersistentListener(menu, "ShowDefaultButtons");
		Button french = menu.languageButtons.transform.Find("Francais").gameObject.AddComponent<Button>();
		french.onClick.AddPersistentListener(chooser, "SetToFrench");
		french.onClick.AddPersistentListener(menu, "ShowDefaultButtons");
		Transform buttons = menu.defaultButtons.transform;
		// The true argument is passed on to AddPersistentListener as the call's argument, the same
		// for both New Game buttons.
		Wire(buttons.Find("NewGame"), menu, "StartNewGame", true);
		Wire(buttons.Find("NewGameNoTutorial"), menu, "StartNewGame_NoTutorial", true);
		Wire(buttons.Find("Credits"), creditsController, "ShowCredits");
		Wire(buttons.Find("Erase"), menu, "Erase");
		Wire(menu.continueButton.transform, menu, "ContinueGame");
		// Confirm and Cancel are looked up inside the delete window, where they were created
		// earlier, not in defaultButtons.
		Wire(menu.confirmDeleteWindow.transform.Find("Confirm"), menu, "ConfirmDelete");
		Wire(menu.confirmDeleteWindow.transform.Find("Cancel"), menu, "CancelDelete");
		Wire(rateApp.promptDisplay.transform.Find("Rate"), rateApp, "RateAppFromURL");
		Wire(rateApp.promptDisplay.transform.Find("Later"), rateApp, "DelayPrompts");
		Wire(rateApp.promptDisplay.transform.Find("Never"), rateApp, "DisablePrompts");

		// BuildOnline comes first because the store made in BuildStore depends on the server
		// connection it sets up.
		BuildOnline(canvas);
		BuildStore(canvas);

		// The menu's labels in English and French
		SceneKit.Translations(canvas,
			"New Game", "Nouvelle partie",
			"New Game without the tutorial", "Nouvelle partie sans tutoriel",
			"Erase", "Effacer",
			"Yes", "Oui",
			"No", "Non",
			"Continue", "Continuer",
			"Credits", "Crédits",
			"Restore Purchases", "Restaurer les achats",
			"Checking for updates...", "Recherche de mises à jour...",
			"Loading...", "Chargement...",
			"Enjoying Mars Colony? Please rate it!", "Vous aimez Mars Colony ? Donnez-lui une note !",
			"Rate", "Noter",
			"Later", "Plus tard",
			"No thanks", "Non merci",
			"Sign in to back up your colonies.", "Connectez-vous pour sauvegarder vos colonies.",
			"Wrong username or password.", "Nom d'utilisateur ou mot de passe incorrect.",
			"Your colony could not be loaded. Please send your save to the testers' server.", "Votre colonie n'a pas pu être chargée. Veuillez envoyer votre sauvegarde au serveur des testeurs.");
	}

	/// <summary>A label made a button: a tap calls the method on the target.</summary>
	static void Wire(Transform _label, MonoBehaviour _target, string _method, object _argument = null)
	{
		_label.gameObject.AddComponent<Button>().onClick.AddPersistentListener(_target, _method, _argument);
	}

	// The store and the game service, kept for the whole game, and the achievement and leaderboard buttons.
	// Made after the Sprout servers, whose connection the store's sale numbers need.
	static void BuildStore(Transform _canvas)
	{
		// The store object is a root object outside the canvas.
		GameObject store = new GameObject("Store");
		// Arguments are read in threes of key, English and French, so a missing string would shift
		// every later triple.
		SceneKit.Texts(store,
			"ads_removed", "Ads removed. Thank you!", "Publicités supprimées. Merci !",
			"purchased", "Purchased", "Acheté");
		PelbeBexIAP iap = store.AddComponent<PelbeBexIAP>();
		// Android and iOS each list five consumable pack IDs and one non-consumable ID, in the
		// same order, under different spellings.
		iap.androidProductIDs = new string[] { "synthium_package_1", "synthium_package_2", "synthium_package_3", "synthium_package_4", "synthium_package_5" };
		iap.androidNonConsumableIDs = new string[] { "remove_ads" };
		iap.iosProductIDs = new string[] { "synthiumPack1", "synthiumPack2", "synthiumPack3", "synthiumPack4", "synthiumPack5" };
		iap.iosNonConsumableIDs = new string[] { "removeAds" };
		// SocialManager shares the store's object; only its Android leaderboard ID is set here.
		store.AddComponent<SocialManager>().androidLeaderboard = "colony_score";

		ShowAchievements achievements = SceneKit.Add<ShowAchievements>("AchievementsButton", _canvas);
		// Each button calls a method on the component that shares its object.
		achievements.gameObject.AddComponent<Button>().onClick.AddPersistentListener(achievements, "DisplayAchievements");
		ShowLeaderboard leaderboard = SceneKit.Add<ShowLeaderboard>("LeaderboardButton", _canvas);
		leaderboard.gameObject.AddComponent<Button>().onClick.AddPersistentListener(leaderboard, "DisplayLeaderboard");
	}

	// The Sprout servers, accounts and cloud saves, and the tester save panel.
	static void BuildOnline(Transform _canvas)
	{
		// SceneKit.Sprout creates the server manager with a single profile at
		// SceneKit.ServerAddress; the client component added next shares that object.
		GameObject sprout = SceneKit.Sprout();
		sprout.AddComponent<PelbeBexSprout>();

		// Account panel: the sign-in button opens it
		Button signIn = SceneKit.Add<Button>("SignInButton", _canvas);
		UserManager users = SceneKit.Add<UserManager>("UserManager", _canvas);
		signIn.onClick.AddPersistentListener(users, "Show");
		// The sign-in label lives inside the button and is translated here on its own; "SIGN IN"
		// is not in the final translation list, so it gets only one TranslationController.
		users.signInButtonLabel.transform.SetParent(signIn.transform, false);
		users.signInButtonLabel.text = "SIGN IN";
		SceneKit.Translate(users.signInButtonLabel.gameObject, "SIGN IN", "CONNEXION");
		users.signInDescript.AddComponent<Text>().text = "Sign in to back up your colonies.";
		// These status messages are keyed triples shown from code, not labels, so the final label
		// pass does not cover them.
		SceneKit.Texts(users.gameObject,
			"backing_up", "Backing up...", "Sauvegarde...",
			"saved", "Saved!", "Sauvegardé !",
			"restoring", "Restoring...", "Restauration...",
			"restored", "Restored!", "Restauré !",
			"no_internet", "No internet connection.", "Pas de connexion Internet.",
			"generic_error", "Something went wrong.", "Une erreur est survenue.");

		// All five panels are moved under displayObject, so hiding it at the end of this section
		// hides all of them at once.
		Transform panels = users.displayObject.transform;
		users.loginPanel.transform.SetParent(panels, false);
		users.registerPanel.transform.SetParent(panels, false);
		users.userPanel.transform.SetParent(panels, false);
		users.waitingDisplay.transform.SetParent(panels, false);
		users.hidePanel.transform.SetParent(panels, false);
		users.hidePanel.AddComponent<Button>().onClick.AddPersistentListener(users, "Hide");

		Transform login = users.loginPanel.transform;
		// The array mixes several component types; SetParent on each part's transform moves that
		// part's whole object into the login panel.
		foreach (Component part in new Component[] { users.loginUsernameInput, users.loginPasswordInput, users.rememberMe, users.loginButton })
		{
			part.transform.SetParent(login, false);
		}
		users.loginMessageDisplay.transform.SetParent(login, false);
		users.loginMessageDisplay.AddComponent<Text>().text = "Wrong username or password.";
		// The wrong-password message starts hidden.
		users.loginMessageDisplay.SetActive(false);
		users.loginButton.onClick.AddPersistentListener(users, "Login");
		SceneKit.Add<Button>("RegisterButton", login).onClick.AddPersistentListener(users, "ShowRegisterPanel");

		Transform register = users.registerPanel.transform;
		foreach (Component part in new Component[] { users.regUsernameInput, users.regPasswordInput, users.regPasswordConfirmInput, users.regEmailInput, users.registerButton, users.registerMessageDisplay })
		{
			part.transform.SetParent(register, false);
		}
		// registerMessageDisplay is a component, so hiding it goes through its gameObject, while
		// the login message above is a GameObject.
		users.registerMessageDisplay.gameObject.SetActive(false);
		users.registerButton.onClick.AddPersistentListener(users, "Register");

		Transform account = users.userPanel.transform;
		foreach (Component part in new Component[] { users.usernameLabel, users.ownerLabel, users.syncDateLabel, users.saveButton, users.restoreButton })
		{
			part.transform.SetParent(account, false);
		}
		// "--" fills the sync date label at start.
		users.syncDateLabel.text = "--";
		users.saveButton.onClick.AddPersistentListener(users, "BackupSave");
		// RestoreSave gets true as its argument, and BackupSave gets none.
		users.restoreButton.onClick.AddPersistentListener(users, "RestoreSave", true);
		SceneKit.Add<Button>("LogoutButton", account).onClick.AddPersistentListener(users, "Logout");
		SceneKit.Add<Button>("ClaimDeviceButton", account).onClick.AddPersistentListener(users, "ClaimDevice");

		users.waitingLabel.transform.SetParent(users.waitingDisplay.transform, false);
		users.cancelButton.transform.SetParent(users.waitingDisplay.transform, false);
		users.cancelButton.AddComponent<Button>().onClick.AddPersistentListener(users, "CancelActiveRequest");
		users.okButton.transform.SetParent(users.waitingDisplay.transform, false);
		users.okButton.AddComponent<Button>().onClick.AddPersistentListener(users, "HideWaitingWindow");
		// The waiting display is hidden on its own as well as through displayObject, so showing
		// the account panel does not also show the waiting window.
		users.waitingDisplay.SetActive(false);
		users.displayObject.SetActive(false);

		// The plain login and register forms, and the popup their checks use
		SceneKit.Add<SproutLoginPanel>("SproutLoginPanel", _canvas);
		SceneKit.Add<SproutRegisterPanel>("SproutRegisterPanel", _canvas);
		UserNotifications notifications = SceneKit.Add<UserNotifications>("UserNotifications", _canvas);
		// Title and message sit under the popup's display, and tapping anywhere on that display
		// calls Hide.
		notifications.titleLabel.transform.SetParent(notifications.display.transform, false);
		notifications.messageLabel.transform.SetParent(notifications.display.transform, false);
		notifications.display.AddComponent<Button>().onClick.AddPersistentListener(notifications, "Hide");
		notifications.display.SetActive(false);

		// Tester saves: five taps on the hidden corner open the panel
		TesterSaveUploader tester = SceneKit.Add<TesterSaveUploader>("TesterSaveUploader", _canvas);
		// The upload address is built from SceneKit.ServerAddress, like the other server
		// addresses.
		tester.URL = SceneKit.ServerAddress + "/sprout/admin/jobs/upload_tester_save.php";
		SceneKit.Add<Button>("TapArea", tester.transform).onClick.AddPersistentListener(tester, "Tap");
		// UpdateID runs when editing of the ID field ends, not on every keystroke.
		tester.idField.onEndEdit.AddPersistentListener(tester, "UpdateID");
		foreach (Component part in new Component[] { tester.nameField, tester.idField, tester.hidePanel })
		{
			part.transform.SetParent(tester.display.transform, false);
		}
		// hidePanel is already a Button, so its own onClick is wired directly, with no Button
		// added.
		tester.hidePanel.onClick.AddPersistentListener(tester, "Hide");
		SceneKit.Add<Button>("UploadButton", tester.display.transform).onClick.AddPersistentListener(tester, "UploadSaveData");
		SceneKit.Add<Button>("DownloadButton", tester.display.transform).onClick.AddPersistentListener(tester, "DownloadSaveData");
		tester.waitingDisplay.transform.SetParent(tester.display.transform, false);
		tester.waitingLabel.transform.SetParent(tester.waitingDisplay.transform, false);
		tester.waitingOkButton.transform.SetParent(tester.waitingDisplay.transform, false);
		tester.display.SetActive(false);
		// The broken-save message gets a Button on its own object, so tapping the message calls
		// HideBroken.
		tester.brokenDisplay.AddComponent<Text>().text = "Your colony could not be loaded. Please send your save to the testers' server.";
		tester.brokenDisplay.AddComponent<Button>().onClick.AddPersistentListener(tester, "HideBroken");
		tester.brokenDisplay.SetActive(false);
		// The admin display starts hidden, like the other tester displays.
		tester.adminDisplay.SetActive(false);
	}
}
