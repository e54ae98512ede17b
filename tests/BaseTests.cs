/*
 * Runs whole-game scenarios on a freshly entered base through the GameTest helpers. EnterBase
 * loads the scene, Run sends text commands such as call, focus off, frames and wait, and Find
 * fetches a live controller. The tests cover the starting view and resources, the two alternating
 * save files chosen by write time, autosave and how focus loss interrupts it, catching up on time
 * away, saves that load under a different culture, loading tips, and settings. Within a test,
 * later steps rely on files written by earlier ones, so the order of EnterBase, focus off and the
 * file checks matters.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class BaseTests : GameTest
{
	/// <summary>
	/// Not cached: each read calls Find again, so a read after a reload does not reuse an instance
	/// looked up before it.
	/// </summary>
	ResourceController Resources
	{
		get { return Find<ResourceController>(); }
	}

	[Fact]
	public void EnteringANewBaseInitialisesItAndShowsTheStartingResources()
	{
		EnterBase();
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal("DefaultView", Find<UIController>().GetActiveState());
		string shown = Commands.Show();
		// Only the third line of the Show dump is checked, and the loading HUD must no longer be
		// listed there once the base is entered.
		Assert.DoesNotContain("Loading_HUD", shown.Split('\n')[2]);
		Assert.Contains("MetalIcon/label: 1000/5000", shown);
		Assert.Contains("FoodIcon/label: 100/500", shown);
	}

	[Fact]
	public void SavesOnFocusLossAndLoadsTheNewerOfTwoFilesAlternating()
	{
		EnterBase();
		Run("call ResourceController.SetResource METAL 750");
		Run("focus off");
		// A focus-loss save writes the plain save file first.
		Assert.True(File.Exists(DataFile("pelbebexbase0.save")));

		EnterBase();
		Assert.Equal(750, Resources.GetCurResourceCount(ResourceType.METAL));
		Run("call ResourceController.SetResource METAL 640");
		Run("focus off");
		// The second save goes to the b file, so saves alternate between two files instead of
		// overwriting one.
		Assert.True(File.Exists(DataFile("pelbebexbase0b.save")));
		// Back-dating the first file makes the b file the newer one by write time, so the next
		// load should pick 640 rather than 750.
		File.SetLastWriteTime(DataFile("pelbebexbase0.save"), DateTime.Now.AddMinutes(-5));

		EnterBase();
		Assert.Equal(640, Resources.GetCurResourceCount(ResourceType.METAL));

		// Three bytes in the newer file make it unreadable; the load must still reach the base
		// scene and fall back to 750 from the older file.
		File.WriteAllBytes(DataFile("pelbebexbase0b.save"), new byte[] { 1, 2, 3 });
		EnterBase();
		// Thirty frames give any failed-load handling time to switch scenes before the scene index
		// is checked.
		Run("frames 30");
		Assert.Equal(Scenes.BASE, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
		Assert.Equal(750, Resources.GetCurResourceCount(ResourceType.METAL));
	}

	[Fact]
	public void AutosaveWritesTheAutosaveFileThenCopiesItOverTheSave()
	{
		EnterBase();
		DataManager dataManager = Find<DataManager>();
		Run("call ResourceController.SetResource SILICA 321");
		bool iconShown = false;
		// Steps one frame at a time until the main save appears, with a bound so that a missing
		// autosave fails the asserts instead of hanging. Meanwhile it records whether the icon was
		// ever shown while the autosave file existed.
		for (int i = 0; i < 30 * 62 && !File.Exists(DataFile("pelbebexbase0.save")); i++)
		{
			Run("frames 1");
			iconShown |= dataManager.autoSaveIcon.activeSelf && File.Exists(DataFile("autosave0.save"));
		}
		// A few more frames let the icon hide and the temporary autosave file go away after its
		// copy over the save.
		Run("frames 3");
		Assert.True(iconShown);
		Assert.False(dataManager.autoSaveIcon.activeSelf);
		Assert.False(File.Exists(DataFile("autosave0.save")));

		EnterBase();
		Assert.Equal(321, Resources.GetCurResourceCount(ResourceType.SILICA));
	}

	[Fact]
	public void FocusLossDuringAnAutosaveStopsItAndSavesInstead()
	{
		EnterBase();
		DataManager dataManager = Find<DataManager>();
		Run("call ResourceController.SetResource SILICA 432");
		// Waits only until the icon shows, so focus off lands while the autosave is still in
		// progress.
		for (int i = 0; i < 30 * 62 && !dataManager.autoSaveIcon.activeSelf; i++)
		{
			Run("frames 1");
		}
		Run("focus off");
		Run("frames 30");
		// Neither the icon nor the autosave file may be left behind once the focus-loss save has
		// taken over.
		Assert.False(dataManager.autoSaveIcon.activeSelf);
		Assert.False(File.Exists(DataFile("autosave0.save")));

		EnterBase();
		Assert.Equal(432, Resources.GetCurResourceCount(ResourceType.SILICA));
	}

	[Fact]
	public void TimeAwayIsResolvedInChunksUnderTheLoadingOverlay()
	{
		EnterBase();
		Run("focus off");
		// The saves are aged by two hours, so the next load has time away to resolve.
		AgeSaves(TimeSpan.FromHours(2));
		StartGame();
		Run("call MainMenuController.ContinueGame");
		Run("wait 6");
		// The base is reached through the main menu's continue and LoadLevelNum 2 rather than
		// EnterBase.
		Run("call LoadLevel.LoadLevelNum 2");
		TimeManager clock = null;
		bool resolving = false;
		// Polls for up to 20 frames for the catch-up state: time paused at scale 0 with the
		// catch-up label shown.
		for (int i = 0; i < 20 && !resolving; i++)
		{
			Run("frames 1");
			clock = Find<TimeManager>();
			resolving = Time.timeScale == 0f && clock.loadingLabel.text == "Catching up on lost time...";
		}
		Assert.True(resolving);
		// Twelve frames later the catch-up must be over, with time running again and the bar
		// between 0.85 and 1.
		Run("frames 12");
		Assert.Equal(1f, Time.timeScale);
		Assert.InRange(clock.loadingBar.fillAmount, 0.85f, 1f);
	}

	[Fact]
	public void ASaveLoadsAfterTheDevicesRegionalFormatChanges()
	{
		// The culture is restored in finally so a failed assert does not leave ar-SA or en-US set
		// for later tests in the same process.
		CultureInfo region = CultureInfo.CurrentCulture;
		try
		{
			EnterBase();
			Run("call ResourceController.SetResource METAL 750");
			// Saving under one culture and loading under another checks that the save text does
			// not depend on the current culture's formatting.
			CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
			Run("focus off");
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
			EnterBase();
			Run("frames 30");
			Assert.Equal(Scenes.BASE, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
			Assert.Equal(750, Resources.GetCurResourceCount(ResourceType.METAL));
		}
		finally
		{
			CultureInfo.CurrentCulture = region;
		}
	}

	[Fact]
	public void EachLoadShowsTheNextTipInTheChosenLanguage()
	{
		EnterBase();
		LoadingTipsManager tips = Find<LoadingTipsManager>();
		// The first load shows the first English tip.
		Assert.Equal(BaseScene.ENGLISH_TIPS[0], tips.tipLabel.text);

		// The language is read from SecurePlayerPrefs when the base loads, so setting it before
		// EnterBase switches the tips to French.
		SecurePlayerPrefs.SetInt("language", (int)LanguageManager.ActiveLanguage.LANGUAGE_FRENCH);
		EnterBase();
		Assert.Equal(BaseScene.FRENCH_TIPS[1], Find<LoadingTipsManager>().tipLabel.text);
		// The tip index advances once per load: the second load shows tip 1 and leaves the stored
		// index at 2 for the next one.
		Assert.Equal(2, SecurePlayerPrefs.GetInt("loading_tips_index"));
	}

	[Fact]
	public void SettingsShowTheStoredValuesAndApplyChangesAtOnce()
	{
		EnterBase();
		SettingsController settings = Find<SettingsController>();
		AudioManager audio = Find<AudioManager>();
		Run("press SettingsButton");
		Assert.Equal(1f, settings.musicSlider.value);

		settings.musicSlider.value = 0.5f;
		settings.effectsSlider.value = 0.25f;
		settings.sensitivitySlider.value = 0.75f;
		// Slider changes apply as soon as they are made: the music source volume and the static
		// getters change with no save or close step.
		Assert.Equal(0.5f, audio.backgroundMusic.volume, 3);
		Assert.Equal(0.5f, AudioManager.GetMusicValue());
		Assert.Equal(0.25f, AudioManager.GetEffectsValue());
		Assert.Equal(0.75f, PlayerController.GetMoveSensitivity());

		Run("press frenchButton");
		Assert.True(Find<LanguageManager>().IsFrench());
		Assert.Equal(settings.activeLanguageColour, settings.frenchButton.color);
		Run("press CloseButton");
		// Two frames let the close run before the panel is checked as inactive.
		Run("frames 2");
		Assert.False(settings.musicSlider.gameObject.activeInHierarchy);

		EnterBase();
		Run("call SettingsController.ShowSettings");
		// After a reload the slider and the music volume still read 0.5, so the values were
		// stored.
		Assert.Equal(0.5f, Find<SettingsController>().musicSlider.value);
		Assert.Equal(0.5f, Find<AudioManager>().backgroundMusic.volume, 3);
	}
}
