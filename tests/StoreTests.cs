/*
 * Checks the premium store and the platform services through service objects that expose what the
 * game asked of them: purchases succeed only after StandardPurchasingModule.ApproveNextPurchase,
 * and the social, notification, URL and analytics objects keep records for the assertions. Covered
 * are currency packs, ad removal and its restore, achievements and leaderboards behind sign-in,
 * the language of the scheduled reminder, the rating prompt's launch count and the analytics
 * session following focus.
 */
using System;
using System.IO;
using Area730.Notifications;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;
using Xunit;

public class StoreTests : GameTest
{
	[Fact]
	public void AnUnpaidPurchaseGrantsNothingAndAnApprovedOneGrantsThePack()
	{
		EnterBase();
		PremiumStoreController store = Find<PremiumStoreController>();
		Run("call PremiumStoreController.ShowStore");
		Assert.Equal("$4.99", store.priceLabels[1].text);
		Assert.False(store.saleLabels[1].gameObject.activeSelf);
		Assert.Contains("Premium Store", GoogleAnalyticsV4.instance.screens);
		// The console's call command cannot reach the approval hook, so only test code can approve
		// a purchase.
		Assert.StartsWith("no public method", Commands.Run("call StandardPurchasingModule.ApproveNextPurchase synthium_package_2"));
		// Unapproved, the purchase grants nothing and shows no reward screen.
		Run("call PremiumStoreController.Purchase 1");
		Assert.Equal(0, PremiumCurrencyController.GetAmount());
		Assert.False(Showing("PremiumPurchaseRewardScreen"));

		StandardPurchasingModule.ApproveNextPurchase("synthium_package_2");
		// Pack index 1 is synthium_package_2 and is worth 500; its product id becomes the label of
		// the last analytics event.
		Run("call PremiumStoreController.Purchase 1");
		Assert.Equal(500, PremiumCurrencyController.GetAmount());
		Assert.Equal("500", store.balanceLabel.text);
		Assert.True(Showing("PremiumPurchaseRewardScreen"));
		Assert.Equal("500", Find<PremiumRewardScreen>().rewardLabel.text);
		Assert.Equal("synthium_package_2", GoogleAnalyticsV4.instance.events[GoogleAnalyticsV4.instance.events.Count - 1].label);
		// An approval covers one purchase only, so a repeat grants nothing more.
		Run("call PremiumStoreController.Purchase 1");
		Assert.Equal(500, PremiumCurrencyController.GetAmount());
	}

	[Fact]
	public void RemovingAdsIsBoughtKeptThroughAnEraseAndRestored()
	{
		EnterBase();
		RemoveAdsController removeAds = Find<RemoveAdsController>();
		Assert.Equal("$2.99", removeAds.buttonLabel.text);
		// Unapproved, the attempt leaves the ads on.
		Run("call RemoveAdsController.AttemptPurchase");
		Assert.False(GlobalEventManager.HasRemovedAds());

		StandardPurchasingModule.ApproveNextPurchase("remove_ads");
		Run("call RemoveAdsController.AttemptPurchase");
		Run("frames 1");
		Assert.True(GlobalEventManager.HasRemovedAds());
		Assert.Equal("Purchased", removeAds.buttonLabel.text);
		Assert.Equal("Ads removed. Thank you!", Find<PremiumRewardScreen>().rewardLabel.text);

		// Deleting the global events save clears the flag; restoring purchases brings it back, and
		// erasing the game keeps it.
		File.Delete(DataFile("globalEvents.save"));
		Assert.False(GlobalEventManager.HasRemovedAds());
		Run("call PelbeBexIAP.RestorePurchases");
		Assert.True(GlobalEventManager.HasRemovedAds());

		StartGame();
		Run("call MainMenuController.Erase");
		Assert.True(GlobalEventManager.HasRemovedAds());
	}

	[Fact]
	public void AchievementsAndTheLeaderboardShowOnceSignedInAndTakeReports()
	{
		// With sign-in refused no screen is shown, and the service has counted two sign-in prompts
		// by then.
		Local.SignInAccepted = false;
		StartGame();
		Local service = (Local)Social.Active;
		Run("call ShowAchievements.DisplayAchievements");
		Assert.Empty(service.screensShown);
		Assert.Equal(2, service.signInPrompts);

		Local.SignInAccepted = true;
		StartGame();
		service = (Local)Social.Active;
		Run("call ShowAchievements.DisplayAchievements");
		Run("call ShowLeaderboard.DisplayLeaderboard");
		// Accepted sign-in lets both screens show in order, and progress and score are recorded as
		// reported.
		Assert.Equal(new[] { "achievements", "leaderboard" }, service.screensShown);
		Run("call SocialManager.ReportProgress first_base 50");
		Run("call SocialManager.SubmitScore 1200");
		Assert.Equal(50.0, service.progress["first_base"]);
		Assert.Equal(1200, Assert.Single(service.scores).Value);
	}

	[Fact]
	public void ChoosingALanguageSchedulesTheReminderInThatLanguage()
	{
		StartGame();
		Run("call LanguageChooser.SetToFrench");
		// Exactly one reminder is scheduled after each change, so switching language replaces it;
		// it is due two days out.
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
			// Only the third start shows the prompt.
			Assert.Equal(start == 3, rate.promptDisplay.activeSelf);
		}

		Run("press Rate");
		// Rate opens the Play store page for this bundle and hides the prompt, and three more
		// starts never show it again.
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
		// A preset count of 2 makes the next start the third.
		SecurePlayerPrefs.SetInt("launch_count", 2);
		StartGame();
		Assert.True(Find<RateApp>().promptDisplay.activeSelf);
		// Later restarts the count: two more starts stay silent and the third asks again.
		Run("press Later");
		Assert.False(Find<RateApp>().promptDisplay.activeSelf);
		StartGame();
		StartGame();
		Assert.False(Find<RateApp>().promptDisplay.activeSelf);
		StartGame();
		Assert.True(Find<RateApp>().promptDisplay.activeSelf);

		// Never stops the prompt even when the count is set back to 2.
		Run("press Never");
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
		// Losing and regaining focus stop and start the session, and each change is recorded as
		// the last session event.
		Run("focus off");
		Assert.False(analytics.sessionActive);
		Assert.Equal("stop", analytics.sessionEvents[analytics.sessionEvents.Count - 1]);
		Run("focus on");
		Assert.True(analytics.sessionActive);
		Assert.Equal("start", analytics.sessionEvents[analytics.sessionEvents.Count - 1]);
	}
}
