/*
 * Runs end-to-end game tests against a local StandInServer, covering accounts, cloud and tester
 * saves, content updates, feedback threads, crash reports and store sales. The game finds the
 * server through the MARS_COLONY_SERVER environment variable. Each test instance gets its own port
 * and server folder in the constructor and removes them in Dispose. Tests drive the game with Run
 * command strings and then poll with RunUntil, because server answers arrive over later frames.
 * Reads and edits of the server's collections go through OnServer, under the server's Gate lock.
 * Several tests stop the server first to cover the offline paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using MarsColonyServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The online jobs, each against the server stand-in started on a free loopback port.
/// </summary>
public class OnlineTests : GameTest, IDisposable
{
	/// <summary>
	/// Started in the constructor and stopped in Dispose; tests may also stop it early to simulate
	/// an unreachable server.
	/// </summary>
	readonly StandInServer server;
	/// <summary>
	/// Folder handed to the server; tests place files in it for the server to hand out, such as the
	/// update's data.save.
	/// </summary>
	readonly string serverFolder;

	public OnlineTests()
	{
		// Binding to port 0 lets the OS choose a free port, which is read back and released so the
		// server can take it. Another process could take it in the short gap before the server
		// starts.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		// Named after dataPath, so each test's server files sit next to that test's own game data
		// folder.
		serverFolder = dataPath + "-server";
		Directory.CreateDirectory(serverFolder);
		// Set before the server starts and before any StartGame, so every game started in this
		// test points at this port.
		Environment.SetEnvironmentVariable("MARS_COLONY_SERVER", "http://127.0.0.1:" + port);
		server = new StandInServer(port, serverFolder, 0);
		server.Start();
	}

	/// <summary>
	/// Hides the base Dispose. The server is stopped first so no request is still writing into
	/// serverFolder when it is deleted, and the recursive delete also removes files tests put
	/// there.
	/// </summary>
	public new void Dispose()
	{
		server.Stop();
		base.Dispose();
		Directory.Delete(serverFolder, true);
	}

	/// <summary>
	/// Looked up again on each access, because a new StartGame brings in a new UserManager.
	/// </summary>
	UserManager Users
	{
		get { return Find<UserManager>(); }
	}

	/// <summary>Runs frames, giving the network time to answer, until the condition holds; returns how many.</summary>
	int RunUntil(Func<bool> _condition)
	{
		// At most 300 tries with a 10 ms sleep each, so about three seconds of waiting plus frame
		// time. The assert after the loop turns a timeout into a test failure. The returned count
		// lets a test also bound how long the wait took, as
		// ContinueDownloadsANewerRevisionThenGoesOnAtOnce does with a limit of 30.
		int frames = 0;
		for (; frames < 300 && !_condition(); frames++)
		{
			Thread.Sleep(10);
			Run("frames 1");
		}
		Assert.True(_condition());
		return frames;
	}

	bool OnServer(Func<bool> _check)
	{
		// Holding Gate keeps the check from reading the server's collections while a server thread
		// changes them. Lambdas passed here may also change those collections, as the thread tests
		// do.
		lock (server.Gate)
		{
			return _check();
		}
	}

	void Register(string _name, string _password)
	{
		Run("call UserManager.ShowRegisterPanel");
		Run("call UserManager.SetUsername " + _name);
		Run("call UserManager.SetPassword " + _password);
		Run("call UserManager.SetEmail " + _name + "@example.com");
		Run("call UserManager.Register");
		RunUntil(() => Users.userPanel.activeSelf);
	}

	[Fact]
	public void RegisterLogInRememberClaimAndLogOut()
	{
		StartGame();
		Register("zoe", "secret1");
		Assert.True(OnServer(() => server.Sprout.Users["zoe"].email == "zoe@example.com"));
		Run("call UserManager.Logout");
		Assert.False(Find<SproutManager>().IsLoggedIn());

		Run("call UserManager.ShowLoginPanel");
		Run("call UserManager.SetUsername zoe");
		Run("call UserManager.SetPassword wrong1");
		Run("call UserManager.Login");
		// A wrong password must bring up the login message and leave the login button usable for
		// another try.
		RunUntil(() => Users.loginMessageDisplay.activeSelf);
		Assert.True(Users.loginButton.interactable);

		// Remember me is set before the correct login, so the sign-in carries over into the next
		// StartGame.
		Users.rememberMe.isOn = true;
		Run("call UserManager.SetPassword secret1");
		Run("call UserManager.Login");
		RunUntil(() => Users.signInButtonLabel.text == "zoe");
		Assert.Equal("zoe", Users.ownerLabel.text);
		Run("call UserManager.ClaimDevice");
		RunUntil(() => OnServer(() => server.Sprout.DeviceOwners.ContainsValue("zoe")));

		// A fresh start with the remembered login must sign in without the form. Logging out
		// afterwards must also erase the stored username.
		StartGame();
		RunUntil(() => Users.signInButtonLabel.text == "zoe");
		Assert.True(Find<SproutManager>().IsLoggedIn());
		Run("call UserManager.Logout");
		Assert.Equal("SIGN IN", Users.signInButtonLabel.text);
		Assert.False(SecurePlayerPrefs.HasKey("username"));

		Run("call UserManager.ShowLoginPanel");
		Users.rememberMe.isOn = true;
		Run("call UserManager.SetUsername zoe");
		Run("call UserManager.SetPassword secret1");
		Run("call UserManager.Login");
		RunUntil(() => Users.userPanel.activeSelf);
		Assert.Equal("zoe", SecurePlayerPrefs.GetString("username"));
	}

	[Fact]
	public void RegisterPanelChecksTheFormBeforeSending()
	{
		// Form checks run in this order, and each failure shows in the notification popup before
		// anything is sent: a password under six characters, then a confirmation that differs,
		// then a missing email.
		StartGame();
		UserNotifications popup = Find<UserNotifications>();
		Run("call SproutRegisterPanel.SetUsername yan");
		Run("call SproutRegisterPanel.SetPassword short");
		Run("call SproutRegisterPanel.Register");
		Assert.Contains("at least 6", popup.messageLabel.text);
		Run("call UserNotifications.Hide");

		Run("call SproutRegisterPanel.SetPassword longer1");
		Run("call SproutRegisterPanel.SetPasswordConfirm longer2");
		Run("call SproutRegisterPanel.Register");
		Assert.Contains("did not match", popup.messageLabel.text);
		Run("call UserNotifications.Hide");

		Run("call SproutRegisterPanel.SetPasswordConfirm longer1");
		Run("call SproutRegisterPanel.Register");
		Assert.Contains("email", popup.messageLabel.text);
		Run("call UserNotifications.Hide");
		Assert.False(popup.display.activeSelf);

		Run("call SproutRegisterPanel.SetEmail yan@example.com");
		Run("call SproutRegisterPanel.Register");
		// Only once all three checks pass does the registration reach the server and sign the new
		// user in.
		RunUntil(() => Find<SproutManager>().IsLoggedIn());
		Assert.Equal("yan", Find<SproutManager>().GetCurrentUsername());
	}

	[Fact]
	public void RegisteringATakenNameShowsTheServersReason()
	{
		StartGame();
		Register("kim", "secret1");
		Run("call UserManager.Logout");
		Run("call UserManager.ShowRegisterPanel");
		Run("call UserManager.SetUsername kim");
		Run("call UserManager.SetPassword secret2");
		Run("call UserManager.SetEmail other@example.com");
		Run("call UserManager.Register");
		// A duplicate name is turned down by the server. Its reason must be shown word for word,
		// and the register button must stay usable.
		RunUntil(() => Users.registerMessageDisplay.gameObject.activeSelf);
		Assert.Equal("That username is already taken.", Users.registerMessageDisplay.text);
		Assert.True(Users.registerButton.interactable);

		Run("call UserManager.SetUsername kim2");
		Run("call UserManager.Register");
		RunUntil(() => Users.userPanel.activeSelf);
		Assert.True(OnServer(() => server.Sprout.Users["kim2"].email == "other@example.com"));
	}

	[Fact]
	public void WithTheServersDownLoginFails()
	{
		// Stopped before StartGame, so the startup online check already sees the user server as
		// down.
		server.Stop();
		StartGame();
		Run("call UserManager.ShowLoginPanel");
		Run("call UserManager.SetUsername zoe");
		Run("call UserManager.SetPassword secret1");
		Run("call UserManager.Login");
		RunUntil(() => Users.loginMessageDisplay.activeSelf);
		Assert.False(Find<SproutServerManager>().IsServerOnline(SproutServerType.USER_SERVER));
	}

	[Fact]
	public void WhenTheServersGoDownAfterTheStartLoginFails()
	{
		StartGame();
		// Stopped after StartGame, so the startup check found the server, and the failure only
		// shows when the login itself is sent.
		server.Stop();
		Run("call UserManager.ShowLoginPanel");
		Run("call UserManager.SetUsername zoe");
		Run("call UserManager.SetPassword secret1");
		Run("call UserManager.Login");
		RunUntil(() => Users.loginMessageDisplay.activeSelf);
		Assert.True(Users.loginButton.interactable);
	}

	[Fact]
	public void WithoutTheKeyExchangeAnAnswerIsReadAsPlainText()
	{
		StartGame();
		string address = Environment.GetEnvironmentVariable("MARS_COLONY_SERVER");
		// A second SproutServerManager, built by hand, whose user server is on loopback port 1,
		// where no server is expected. Only the message and stats servers point at the running
		// server.
		SproutServerManager manager = new GameObject("Sprout").AddComponent<SproutServerManager>();
		manager.connectionTestTimeoutMS = 3000;
		manager.serverProfiles = new[] { new ServerProfile { appName = "mars_colony", messageServerAddress = address + "/sprout/message", statsServerAddress = address + "/sprout/stats", userServerAddress = "http://127.0.0.1:1/sprout/user" } };
		// One frame gives the manager its first update, after which the message server must
		// already count as online.
		Run("frames 1");
		Assert.True(manager.IsServerOnline(SproutServerType.MESSAGE_SERVER));

		WWWForm form = null;
		manager.InitializeForm(ref form);
		manager.AddCommand(ref form, "get_threads");
		SproutServerRequest request = SproutServerManager.CreateServerRequest(form.data, SproutServerType.MESSAGE_SERVER);
		manager.SendAsyncRequest(request);
		// Waits for any status other than SENT, so a failed request ends the wait too and is then
		// caught by the FINISHED assert.
		RunUntil(() => request.status != SproutServerRequestStatus.SENT);
		Assert.Equal(SproutServerRequestStatus.FINISHED, request.status);
		Assert.Equal("0", request.textResponse);
	}

	[Fact]
	public void SigningInLoadsTheAchievementsAndTheirDescriptions()
	{
		StartGame();
		Assert.NotNull(Find<SocialManager>().GetAchievements());
		Assert.NotNull(Find<SocialManager>().GetAchievementDescriptions());
	}

	[Fact]
	public void CloudBackupThenRestoreOverALocalSave()
	{
		// The 250 byte checks that values above 127 survive the round trip unchanged.
		byte[] colony = { 1, 2, 3, 250 };
		byte[] events = { 9, 8, 7 };
		File.WriteAllBytes(DataFile("pelbebexbase0.save"), colony);
		File.WriteAllBytes(DataFile("globalEvents.save"), events);
		StartGame();
		Register("ada", "secret1");
		// Restore stays disabled until a backup exists for this account.
		Assert.False(Users.restoreButton.interactable);

		Run("call UserManager.BackupSave");
		RunUntil(() => Users.waitingLabel.text == "Saved!");
		Assert.NotEqual("--", Users.syncDateLabel.text);
		Run("frames 1");
		Assert.True(Users.restoreButton.interactable);
		Run("call UserManager.HideWaitingWindow");

		// The local save is overwritten and the events file deleted, so only a successful restore
		// can bring both back byte for byte.
		File.WriteAllBytes(DataFile("pelbebexbase0.save"), new byte[] { 0 });
		File.Delete(DataFile("globalEvents.save"));
		// With true, the restore first asks for confirmation; nothing is restored until
		// ConfirmDelete.
		Run("call UserManager.RestoreSave true");
		Assert.True(Find<MainMenuController>().confirmDeleteWindow.activeSelf);
		Run("call MainMenuController.ConfirmDelete");
		RunUntil(() => Users.waitingLabel.text == "Restored!");
		Assert.Equal(colony, File.ReadAllBytes(DataFile("pelbebexbase0.save")));
		Assert.Equal(events, File.ReadAllBytes(DataFile("globalEvents.save")));
		// The restore must not create a save for any base other than the one backed up.
		Assert.False(File.Exists(DataFile("pelbebexbase1.save")));
	}

	[Fact]
	public void CancellingABackupClosesTheWaitingWindow()
	{
		File.WriteAllBytes(DataFile("pelbebexbase0.save"), new byte[] { 1, 2, 3 });
		StartGame();
		Register("bo", "secret1");
		Run("call UserManager.BackupSave");
		// Cancelled straight after sending, before any frame has run.
		Run("call UserManager.CancelActiveRequest");
		Assert.False(Users.waitingDisplay.activeSelf);
		// The sleep and frames give a late server answer time to arrive. The waiting label and
		// sync date must not change, so an answer to a cancelled request is dropped.
		Thread.Sleep(200);
		Run("frames 2");
		Assert.Equal("Backing up...", Users.waitingLabel.text);
		Assert.Equal("--", Users.syncDateLabel.text);

		Run("call UserManager.RestoreSave false");
		// The restore still works, so the cancelled backup did reach the server. The sync date
		// stays "--" all the same.
		RunUntil(() => Users.waitingLabel.text == "Restored!");
		Assert.Equal("--", Users.syncDateLabel.text);
	}

	[Fact]
	public void TesterSavesUploadUnderANameAndDownloadById()
	{
		byte[] colony = { 4, 5, 6, 7, 8, 9 };
		File.WriteAllBytes(DataFile("pelbebexbase2.save"), colony);
		StartGame();
		TesterSaveUploader tester = Find<TesterSaveUploader>();
		for (int i = 0; i < 4; i++)
		{
			Run("call TesterSaveUploader.Tap");
		}
		Assert.False(tester.display.activeSelf);
		Run("call TesterSaveUploader.Tap");
		Assert.True(tester.display.activeSelf);

		tester.nameField.EndEdit("tess");
		Run("call TesterSaveUploader.UploadSaveData");
		RunUntil(() => tester.waitingLabel.text == "Upload Successful!");
		// The uploaded record keeps the name from the name field.
		Assert.True(OnServer(() => server.TesterSaves.Saves[0].name == "tess"));

		File.Delete(DataFile("pelbebexbase2.save"));
		File.WriteAllBytes(DataFile("globalEvents.save"), new byte[] { 3, 2, 1 });
		// Id 1 is the first upload stored on the server, the one made above.
		tester.idField.EndEdit("1");
		Run("call TesterSaveUploader.DownloadSaveData");
		// Checked without waiting, so the test expects the download to complete within the
		// DownloadSaveData call.
		Assert.Equal(colony, File.ReadAllBytes(DataFile("pelbebexbase2.save")));
		Assert.Equal(new byte[] { 3, 2, 1 }, File.ReadAllBytes(DataFile("globalEvents.save")));
		Assert.False(File.Exists(DataFile("pelbebexbase0.save")));
	}

	[Fact]
	public void ATesterUploadShowsItsWaitWhileTheServerIsSlowAndAFailureWhenItFails()
	{
		StartGame();
		TesterSaveUploader tester = Find<TesterSaveUploader>();
		tester.Show();
		ManualResetEvent held = new ManualResetEvent(false);
		// The thread holds Gate for one second, and held makes sure the lock is taken before the
		// upload is sent. While Gate is held, the server's answer must wait, so the waiting state
		// can be checked.
		new Thread(() => { lock (server.Gate) { held.Set(); Thread.Sleep(1000); } }).Start();
		held.WaitOne();
		Run("call TesterSaveUploader.UploadSaveData");
		Assert.Equal("Uploading...", tester.waitingLabel.text);
		Assert.False(tester.hidePanel.interactable);
		RunUntil(() => tester.waitingLabel.text == "Upload Successful!");

		// A path the server does not serve makes the upload fail while the server is still
		// running. The second failure below comes from the server being stopped.
		tester.URL = Environment.GetEnvironmentVariable("MARS_COLONY_SERVER") + "/sprout/admin/jobs/missing.php";
		Run("call TesterSaveUploader.UploadSaveData");
		RunUntil(() => tester.waitingLabel.text == "Upload Failed!");
		server.Stop();
		Run("call TesterSaveUploader.UploadSaveData");
		RunUntil(() => tester.waitingLabel.text == "Upload Failed!");
		// After a failure the OK button shows and the hide panel becomes usable again, the reverse
		// of the waiting state checked above.
		Assert.True(tester.waitingOkButton.activeSelf);
		Assert.True(tester.hidePanel.interactable);
	}

	[Fact]
	public void ContinueDownloadsANewerRevisionThenGoesOnAtOnce()
	{
		// Each block is written as BinaryWriter's 4-byte little-endian length, followed by the
		// block's ASCII bytes. For "<Skills/>" that is the length 9 followed by 9 bytes. For ASCII
		// text the char count used as the length equals the byte count.
		MemoryStream blocks = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(blocks);
		foreach (string block in new[] { "<Buildings/>", "<Skills/>" })
		{
			writer.Write(block.Length);
			writer.Write(System.Text.Encoding.ASCII.GetBytes(block));
		}
		File.WriteAllBytes(Path.Combine(serverFolder, "data.save"), blocks.ToArray());
		// Revision 2 on the server against a fresh install with no stored revision is what makes
		// Continue fetch the file.
		server.Updates.Revision = 2;

		StartGame();
		Run("call MainMenuController.ContinueGame");
		RunUntil(() => SceneManager.GetActiveScene().buildIndex == Scenes.PLANET_VIEW);
		Assert.Equal(blocks.ToArray(), File.ReadAllBytes(DataFile("data.save")));
		Assert.Equal(2, SecurePlayerPrefs.GetInt("update_revision_number"));
		// Index 1 reads the second block, so this checks that the length prefixes are followed
		// correctly.
		Assert.Equal("<Skills/>", System.Text.Encoding.ASCII.GetString(Utility.LoadXMLBytesFromUpdate(1)));

		// The downloaded file is deleted, but the stored revision is still 2. The second Continue
		// must therefore start no download and reach the planet view within 30 frames.
		File.Delete(DataFile("data.save"));
		StartGame();
		Run("call MainMenuController.ContinueGame");
		Assert.InRange(RunUntil(() => SceneManager.GetActiveScene().buildIndex == Scenes.PLANET_VIEW), 0, 30);
		Assert.False(File.Exists(DataFile("data.save")));
	}

	[Fact]
	public void AFailedUpdateDownloadEndsTheCheckAndLeavesTheRevisionToFetchAgain()
	{
		server.Updates.Revision = 2;
		StartGame();
		UpdateManager updates = Find<UpdateManager>();
		// Only the first update path is sent to loopback port 1, where no server is expected, so
		// the download fails.
		updates.updateServerPaths[0] = "http://127.0.0.1:1/update/data.save";
		Run("call UpdateManager.CheckForUpdate");
		RunUntil(() => !updates.IsUpdating());
		Assert.False(File.Exists(DataFile("data.save")));
		// On failure the stored revision is left unchanged, so the next check tries revision 2
		// again.
		Assert.Equal(0, SecurePlayerPrefs.GetInt("update_revision_number"));
	}

	/// <summary>Continues to the planet view once the content update has answered, then enters base 0.</summary>
	void EnterBaseOnline()
	{
		StartGame();
		// Set before Continue so the base opens without the tutorial.
		SecurePlayerPrefs.SetInt("tutorial_finished", 1);
		Run("call MainMenuController.ContinueGame");
		RunUntil(() => SceneManager.GetActiveScene().buildIndex == Scenes.PLANET_VIEW);
		// The fixed 30 frames give the base scene time to load and set up.
		Run("call LoadLevel.LoadLevelNum 2");
		Run("frames 30");
	}

	[Fact]
	public void AdminMessagesStartAThreadOpenItAndTakeAReply()
	{
		EnterBaseOnline();
		FeedbackController feedback = Find<FeedbackController>();
		Run("call FeedbackController.Show");
		// The sleep and frames let the inbox load from the server before a message is written.
		Thread.Sleep(300);
		Run("frames 2");
		feedback.subjectInput.EndEdit("Rover stuck");
		feedback.bodyInput.EndEdit("My rover cannot move");
		Run("call FeedbackController.SendSproutMessage");
		RunUntil(() => feedback.sendingLabel.text == "Message sent!");
		// AddAdminReply must return "success" for thread 1, the thread this message just started.
		Assert.True(OnServer(() => server.Sprout.AddAdminReply(1, "Ana", "Try the other path") == "success"));
		Run("call FeedbackController.HideSendingPanel");
		RunUntil(() => Find<SproutThreadDisplayListItem>() != null);
		SproutThreadDisplayListItem row = Find<SproutThreadDisplayListItem>();
		Assert.Equal("Rover stuck", row.subjectLabel.text);
		Assert.Equal("1", row.authorLabel.text);

		Run("frames 1");
		Run("call SproutThreadDisplayListItem.ToggleSelection");
		Assert.True(feedback.threadDisplay.activeSelf);
		Assert.Equal("INBOX > Rover stuck", feedback.subjectLabel.text);
		// Two entries: the player's first message and the admin reply.
		Assert.Equal(2, feedback.messageParent.childCount);
		feedback.bodyInput.EndEdit("Thanks");
		Run("call FeedbackController.SendSproutMessage");
		RunUntil(() => feedback.sendingLabel.text == "Message sent!");
		Run("call FeedbackController.HideSendingPanel");
		RunUntil(() => feedback.messageParent.childCount == 3);
		// The player's own message is shown with "me" as its author.
		Assert.Contains(feedback.messageParent.GetComponentsInChildren<SproutMessageListItem>(), m => m.messageLabel.text == "Thanks" && m.authorLabel.text == "me");

		Run("call FeedbackController.HideThreadDisplay");
		// Closing the thread must clear its unread mark and report the feedback screen to
		// analytics.
		RunUntil(() => !row.unreadDisplay.activeSelf);
		Assert.False(feedback.threadDisplay.activeSelf);
		Assert.Equal("Feedback View", GoogleAnalyticsV4.instance.screens[GoogleAnalyticsV4.instance.screens.Count - 1]);
	}

	[Fact]
	public void AnOpenThreadStaysOpenWhenTheThreadsComeBackInAnotherOrderOrNone()
	{
		EnterBaseOnline();
		FeedbackController feedback = Find<FeedbackController>();
		Run("call FeedbackController.Show");
		Thread.Sleep(300);
		Run("frames 2");
		foreach (string subject in new[] { "First", "Second" })
		{
			// Waits until the list has as many rows as the server has threads before each send, so
			// the next message goes out after the list has caught up.
			RunUntil(() => OnServer(() => server.Sprout.Threads.Count == UnityEngine.Object.FindObjectsOfType<SproutThreadDisplayListItem>().Length));
			feedback.subjectInput.EndEdit(subject);
			feedback.bodyInput.EndEdit("Hello");
			Run("call FeedbackController.SendSproutMessage");
			RunUntil(() => feedback.sendingLabel.text == "Message sent!");
			Run("call FeedbackController.HideSendingPanel");
		}
		RunUntil(() => UnityEngine.Object.FindObjectsOfType<SproutThreadDisplayListItem>().Length == 2);
		Run("call FeedbackController.DisplayThread 2");
		Assert.Equal("INBOX > Second", feedback.subjectLabel.text);

		// Reversing the server's list changes the order the threads come back in. The open thread
		// must still be found as thread 2 and show its new reply.
		Assert.True(OnServer(() => { server.Sprout.Threads.Reverse(); return server.Sprout.AddAdminReply(2, "Ana", "Hi") == "success"; }));
		// Called with no message pending. The waits that follow rely on it making the thread list
		// reload.
		Run("call FeedbackController.HideSendingPanel");
		RunUntil(() => feedback.messageParent.childCount == 2);
		Assert.Equal("INBOX > Second", feedback.subjectLabel.text);

		// With no threads left on the server, the open thread cannot be kept, and the view falls
		// back to the inbox.
		Assert.True(OnServer(() => { server.Sprout.Threads.Clear(); return true; }));
		Run("call FeedbackController.HideSendingPanel");
		RunUntil(() => feedback.inboxDisplay.activeSelf);
		Assert.False(feedback.threadDisplay.activeSelf);
	}

	[Fact]
	public void ACorruptBaseSaveIsReportedRetriedThenShownBrokenInTheMenu()
	{
		// Three bytes the base loader cannot read.
		File.WriteAllBytes(DataFile("pelbebexbase0.save"), new byte[] { 1, 2, 3 });
		EnterBaseOnline();
		RunUntil(() => SceneManager.GetActiveScene().buildIndex == Scenes.MAIN_MENU);
		// Two reports reach the server, the first naming base 0, which matches the report being
		// sent again once.
		Assert.True(OnServer(() => server.SaveFailureReports.Count == 2 && server.SaveFailureReports[0]["base"] == "0"));
		Assert.True(Find<TesterSaveUploader>().brokenDisplay.activeSelf);
		// The game time scale must be back to normal in the menu after the failed load.
		Assert.Equal(1f, Time.timeScale);
		Run("call TesterSaveUploader.HideBroken");
		// The broken notice, once hidden, must not come back on the next start.
		StartGame();
		Assert.False(Find<TesterSaveUploader>().brokenDisplay.activeSelf);
	}

	[Fact]
	public void WithoutTheReportServerACorruptSaveStillFallsBackToTheMenu()
	{
		server.Stop();
		File.WriteAllBytes(DataFile("pelbebexbase0.save"), new byte[] { 1, 2, 3 });
		EnterBaseOnline();
		RunUntil(() => SceneManager.GetActiveScene().buildIndex == Scenes.MAIN_MENU);
		Assert.True(Find<TesterSaveUploader>().brokenDisplay.activeSelf);
	}

	[Fact]
	public void APackOnSaleGrantsTheServersExtraAndReportsTheSale()
	{
		// Sent straight to the server as an admin form before the game starts, so the sale is in
		// place when the store loads. Wait blocks until the post has finished.
		using (HttpClient admin = new HttpClient())
		{
			Dictionary<string, string> sale = new Dictionary<string, string> { { "product", "synthium_package_2" }, { "percent", "20" } };
			admin.PostAsync(Environment.GetEnvironmentVariable("MARS_COLONY_SERVER") + StandInServer.SPROUT_ADMIN_SALE, new FormUrlEncodedContent(sale)).Wait();
		}
		EnterBaseOnline();
		PremiumStoreController store = Find<PremiumStoreController>();
		Run("call PremiumStoreController.ShowStore");
		// Index 1 of saleLabels is the pack bought with Purchase 1 below.
		Assert.Equal("+20%", store.saleLabels[1].text);
		Assert.True(store.saleLabels[1].gameObject.activeSelf);
		// The store's next purchase of this product is approved, so Purchase completes during the
		// call.
		UnityEngine.Purchasing.StandardPurchasingModule.ApproveNextPurchase("synthium_package_2");
		Run("call PremiumStoreController.Purchase 1");
		Assert.Equal(600, PremiumCurrencyController.GetAmount());
		RunUntil(() => OnServer(() => server.Sprout.SalesReported.Contains("synthium_package_2")));
	}

	[Fact]
	public void WithTheServersDownAMessageFailsAndTheOverlayCloses()
	{
		server.Stop();
		// Uses EnterBase rather than EnterBaseOnline, so no content update is waited for while the
		// server is down.
		EnterBase();
		FeedbackController feedback = Find<FeedbackController>();
		Run("call FeedbackController.Show");
		Run("frames 2");
		// Closes and reopens the feedback view before sending, so the message is sent from a view
		// opened a second time.
		Run("call FeedbackController.Hide");
		Run("call FeedbackController.Show");
		Run("frames 2");
		feedback.bodyInput.EndEdit("Hello");
		Run("call FeedbackController.SendSproutMessage");
		Run("frames 2");
		// Checked after only two frames, so a send that cannot connect is expected to fail within
		// them.
		Assert.Equal("The message could not be sent.", feedback.sendingLabel.text);
		Run("call FeedbackController.HideSendingPanel");
		Run("call FeedbackController.Hide");
	}
}
