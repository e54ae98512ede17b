using System;
using Area730.Notifications;
using UnityEngine;
using Xunit;

public class StoreTests : GameTest
{
	[Fact]
	public void ChoosingALanguageSchedulesTheReminderInThatLanguage()
	{
		StartGame();
		Run("call LanguageChooser.SetToFrench");
		NotificationInstance reminder = Assert.Single(AndroidNotifications.scheduled);
		Assert.Equal(Find<NotificationManager>().frenchTitle, reminder.title);
		Assert.Equal(TimeSpan.FromDays(2), reminder.delay);

		Run("call LanguageChooser.SetToEnglish");
		reminder = Assert.Single(AndroidNotifications.scheduled);
		Assert.Equal("Come back to us, Commander!", reminder.title);
		Assert.Equal("Your base needs you!", reminder.body);
	}

	[Fact]
	public void EveryThirdStartAsksForARatingAndRatingOpensTheStorePage()
	{
		RateApp rate = null;
		for (int start = 1; start <= 3; start++)
		{
			StartGame();
			rate = Find<RateApp>();
			Assert.Equal(start == 3, rate.promptDisplay.activeSelf);
		}

		Run("call RateApp.RateAppFromURL");
		Assert.Equal("http://play.google.com/store/apps/details?id=" + Application.bundleIdentifier, Application.OpenedURLs[Application.OpenedURLs.Count - 1]);
		Assert.False(rate.promptDisplay.activeSelf);

		for (int start = 1; start <= 3; start++)
		{
			StartGame();
			Assert.False(Find<RateApp>().promptDisplay.activeSelf);
		}
	}

	[Fact]
	public void LaterRestartsTheCountAndNoThanksStopsThePrompts()
	{
		SecurePlayerPrefs.SetInt("launch_count", 2);
		StartGame();
		Assert.True(Find<RateApp>().promptDisplay.activeSelf);
		Run("call RateApp.DelayPrompts");
		Assert.False(Find<RateApp>().promptDisplay.activeSelf);
		StartGame();
		StartGame();
		Assert.False(Find<RateApp>().promptDisplay.activeSelf);
		StartGame();
		Assert.True(Find<RateApp>().promptDisplay.activeSelf);

		Run("call RateApp.DisablePrompts");
		SecurePlayerPrefs.SetInt("launch_count", 2);
		StartGame();
		Assert.False(Find<RateApp>().promptDisplay.activeSelf);
	}

	[Fact]
	public void TheAnalyticsSessionFollowsFocus()
	{
		StartGame();
		SeedAnalytics analytics = SeedAnalytics.GetInstance();
		Assert.True(analytics.sessionActive);
		Run("focus off");
		Assert.False(analytics.sessionActive);
		Assert.Equal("stop", analytics.sessionEvents[analytics.sessionEvents.Count - 1]);
		Run("focus on");
		Assert.True(analytics.sessionActive);
		Assert.Equal("start", analytics.sessionEvents[analytics.sessionEvents.Count - 1]);
	}
}
