/*
 * Drives the main menu through typed commands the way a player would, then checks which button
 * groups show, what the screen says and what happened to save files and stored settings. Each test
 * calls StartGame, which clears the game's static state, so a second call in the same test acts as
 * a relaunch: anything still present afterwards came from the test's data folder or stored
 * preferences, not from memory. Settings written before StartGame, such as the language or the ads
 * flag, are what the menu finds when it opens.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MainMenuTests : GameTest
{
	/// <summary>
	/// Looked up on each use rather than stored, so after a second StartGame it returns the menu
	/// controller of the new launch.
	/// </summary>
	MainMenuController Menu
	{
		get { return Find<MainMenuController>(); }
	}

	[Fact]
	public void FirstStartAsksForTheLanguageAndRemembersIt()
	{
		StartGame();
		Assert.True(Menu.languageButtons.activeSelf);
		Assert.False(Menu.defaultButtons.activeSelf);

		Run("press Francais");
		Assert.True(Menu.defaultButtons.activeSelf);
		Assert.True(Find<LanguageManager>().IsFrench());
		Assert.Contains("Nouvelle partie", Commands.Show());

		// Second launch with static state cleared: the French text and the hidden language buttons
		// can only come from what the first press stored.
		StartGame();
		Assert.False(Menu.languageButtons.activeSelf);
		Assert.True(Menu.defaultButtons.activeSelf);
		Assert.True(Find<LanguageManager>().IsFrench());
		Assert.Contains("Connectez-vous pour sauvegarder vos colonies.", Commands.Show());
	}

	[Fact]
	public void NewGameWithoutASaveChecksForUpdatesThenOpensThePlanetView()
	{
		StartGame();
		Run("press English");
		Run("press NewGame");
		// The fresh data folder holds no save, so no delete prompt appears and the update check
		// starts at once.
		Assert.False(Menu.confirmDeleteWindow.activeSelf);
		Assert.True(Find<UpdateManager>().IsUpdating());
		Run("wait 6");
		Assert.Equal(Scenes.PLANET_VIEW, SceneManager.GetActiveScene().buildIndex);
	}

	[Fact]
	public void NewGameOverASaveAsksFirstThenErasesAllButTheAdsFlag()
	{
		// A one-byte file under a base save's name is enough here for the continue button to show.
		File.WriteAllBytes(DataFile("pelbebexbase0.save"), new byte[] { 1 });
		SecurePlayerPrefs.SetInt("language", (int)LanguageManager.ActiveLanguage.LANGUAGE_FRENCH);
		GlobalEventManager.SetAdsRemoved(true);
		StartGame();
		Run("frames 1");
		Assert.True(Menu.continueButton.activeSelf);

		Run("press NewGame");
		Assert.True(Menu.confirmDeleteWindow.activeSelf);
		// The prompt is in French because the language was stored before the launch.
		Assert.StartsWith("Cette évaluation", Menu.confirmLabel.text);
		Run("press Cancel");
		Assert.False(Menu.confirmDeleteWindow.activeSelf);
		Assert.True(File.Exists(DataFile("pelbebexbase0.save")));

		// Confirming deletes the save but keeps the ads-removed flag, then starts the update check
		// like a new game without a save; a frame later the continue button is gone.
		Run("press NewGame");
		Run("press Confirm");
		Assert.False(File.Exists(DataFile("pelbebexbase0.save")));
		Assert.True(GlobalEventManager.HasRemovedAds());
		Assert.True(Find<UpdateManager>().IsUpdating());
		Run("frames 1");
		Assert.False(Menu.continueButton.activeSelf);
	}

	[Fact]
	public void NoTutorialGameAndEraseWithoutAsking()
	{
		SecurePlayerPrefs.SetInt("language", (int)LanguageManager.ActiveLanguage.LANGUAGE_ENGLISH);
		StartGame();
		Run("press NewGameNoTutorial");
		Assert.Equal(1, SecurePlayerPrefs.GetInt("tutorial_finished"));

		// The save name carries a suffix after the base number and the autosave has its own name;
		// Erase removes both and drops the tutorial key entirely rather than setting it to 0.
		File.WriteAllBytes(DataFile("pelbebexbase3b.save"), new byte[] { 1 });
		File.WriteAllBytes(DataFile("autosave3.save"), new byte[] { 1 });
		Assert.True(BaseManager.SaveExists());
		Run("press Erase");
		Assert.False(BaseManager.SaveExists());
		Assert.False(File.Exists(DataFile("autosave3.save")));
		Assert.False(SecurePlayerPrefs.HasKey("tutorial_finished"));
	}

	[Fact]
	public void CreditsShowInTheChosenLanguageAndScrollUp()
	{
		StartGame();
		Run("press English");
		Run("press Credits");
		CreditsController credits = Find<CreditsController>();
		Assert.True(credits.englishText.activeInHierarchy);
		Assert.False(credits.frenchText.activeSelf);
		Run("frames 30");
		Assert.InRange(credits.creditsScroll.anchoredPosition.y, 59f, 61f);
		Assert.Contains("Credits", Commands.Show());

		// Closing takes effect only as frames pass, so two frames run before the English text is
		// checked as hidden.
		Run("press CloseButton");
		Run("frames 2");
		Assert.False(credits.englishText.activeInHierarchy);
	}
}
