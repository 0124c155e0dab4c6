/*
 * Tests for a user settings class built on UserBase, covering local settings saved to a prefs file
 * and cloud settings synchronised with the server object from FuzzNetterManager. GameUser records
 * each callback into m_Events and reads its data versions and cloud keys from static fields that
 * the UserTests constructor resets, because AddComponent takes no arguments. Each test creates the
 * user through Start, which runs Awake and so Initialise, then drives time by playing frames.
 * Errors logged through Unity are collected into m_Errors for the tests to check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FuzzNetClient;
using FuzzNetClient.CloudDocument.Core;
using SyteNix;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A game's user class, initialised from its Awake as UserBase expects.
	/// </summary>
	public class GameUser : UserBase<GameUser>
	{
		/// <summary>
		/// Static so a test can change them before Start creates the component; read through the
		/// overridden version properties.
		/// </summary>
		public static int s_LocalVersion = 2;
		public static int s_CloudVersion = 1;
		/// <summary>
		/// Cloud keys handed to Initialise in Awake; each CloudPref pairs a key with the type its
		/// value must have.
		/// </summary>
		public static List<CloudPref> s_Keys;
		/// <summary>
		/// Returned by IsSavingEnabled; U2 shows the save waiting while this is false.
		/// </summary>
		public bool m_SavingEnabled = true;
		public bool m_PreferRemote = true;
		/// <summary>
		/// When set, the upgrade callback returns without calling lStore, which U6 expects to end
		/// the sync with nothing applied.
		/// </summary>
		public bool m_DeclineUpgrade;
		public List<string> m_Events = new List<string>();

		protected override void Awake()
		{
			// base.Awake runs before Initialise; U1 shows the fresh-install or new-version
			// callbacks firing during this start.
			base.Awake();
			Initialise(Debug.unityLogger, new PlayerPrefsAdaptor(), s_Keys);
		}

		protected override void OnLoadedNewLocalDataStructureVersion(int lPreviousVersion) { m_Events.Add("NewLocalVersion " + lPreviousVersion); }
		protected override void OnLoadedFreshInstall() { m_Events.Add("FreshInstall"); }
		protected override bool IsSavingEnabled() { return m_SavingEnabled; }
		protected override int LocalDataStructureVersion { get { return s_LocalVersion; } }
		public override int CloudDataStructureVersion { get { return s_CloudVersion; } }
		public override float CloudSyncPeriod { get { return 30f; } }
		protected override void Cloud_OnDataDownloaded() { m_Events.Add("Downloaded"); }
		protected override void Cloud_OnClientUpgradeRequired() { m_Events.Add("ClientUpgradeRequired"); }
		protected override void Cloud_OnSynchronisationError(FuzzNetError lError) { m_Events.Add("Error " + lError.message); }

		/// <summary>
		/// Logs both Coins values, e.g. "Conflict 10 50" in U5, then resolves by passing one
		/// document to lAccept.
		/// </summary>
		protected override void Cloud_OnConflictOccurred(CloudDocument lLocal, CloudDocument lRemote, Action<CloudDocument> lAccept)
		{
			m_Events.Add("Conflict " + lLocal.Content["Coins"] + " " + lRemote.Content["Coins"]);
			lAccept(m_PreferRemote ? lRemote : lLocal);
		}

		/// <summary>
		/// Receives content saved under an older cloud version and returns upgraded content through
		/// lStore: Coins 4 saved at version 0 becomes 40.
		/// </summary>
		protected override void Cloud_OnDataRequiresUpgrade(int lSavedVersion, Dictionary<string, object> lContent, Action<Dictionary<string, object>> lStore)
		{
			m_Events.Add("Upgrade " + lSavedVersion);
			if (m_DeclineUpgrade)
			{
				return;
			}
			lContent["Coins"] = (int)lContent["Coins"] * 10;
			lStore(lContent);
		}

		/// <summary>
		/// Exposes protected base members so the tests can call them.
		/// </summary>
		public void Force(List<CloudPref> lKeys) { ForceSettingCloud(lKeys); }
		public void UpdateNotified() { Cloud_OnRequireUpdateNotified(); }
	}

	public class UserTests : EngineTest
	{
		private readonly List<string> m_Errors = new List<string>();
		/// <summary>
		/// The server object shared through FuzzNetterManager; tests read and upload the UserBase
		/// document on it directly.
		/// </summary>
		private readonly FuzzNetter m_Server;

		public UserTests()
		{
			// The reset comes first so m_Server and the static fields are set up anew for each
			// test.
			FuzzNetterManager.Reset();
			m_Server = FuzzNetterManager.Instance.GetFuzzNetter();
			GameUser.s_LocalVersion = 2;
			GameUser.s_CloudVersion = 1;
			GameUser.s_Keys = new List<CloudPref> { new CloudPref { m_Key = "Coins", m_DataType = typeof(int) } };
			// Only Error and Assert messages are kept, so warnings never fail the m_Errors checks.
			Application.logMessageReceived += (c, s, t) => { if (t == LogType.Error || t == LogType.Assert) m_Errors.Add(c); };
		}

		/// <summary>
		/// AddComponent runs Awake, so the returned user is already initialised.
		/// </summary>
		private static GameUser Start()
		{
			return new GameObject("User").AddComponent<GameUser>();
		}

		/// <summary>
		/// Yields null when no UserBase document exists or the key is absent, which lets a test
		/// tell an unsynced value from a synced one.
		/// </summary>
		private object Server(string lKey)
		{
			FuzzNetter.StoredDocument lDocument = m_Server.Download("UserBase");
			return lDocument != null && lDocument.Content.ContainsKey(lKey) ? lDocument.Content[lKey] : null;
		}

		/// <summary>
		/// An empty string before the first save.
		/// </summary>
		private string SavedPrefs()
		{
			string lPath = Path.Combine(m_Folder, "PlayerPrefs.json");
			return File.Exists(lPath) ? File.ReadAllText(lPath) : "";
		}

		[Fact]
		public void U1_InitialiseOnFreshInstallNewVersionAndServerChange()
		{
			// A fresh start records FreshInstall, stores AccountVersion as the local version 2 and
			// puts the server name under User.PreviousServer in the cloud document.
			GameUser lUser = Start();
			Assert.Equal(new[] { "FreshInstall" }, lUser.m_Events);
			int lVersion;
			Assert.True(lUser.GetSetting("AccountVersion", out lVersion));
			Assert.Equal(2, lVersion);
			Assert.Equal("Local", Server("User.PreviousServer"));
			Assert.Contains("AccountVersion", SavedPrefs());
			Assert.True(lUser.CloudKeyValidationEnabled);
			Assert.False(lUser.ServerTypeHasChanged);
			Assert.Empty(m_Errors);

			// The next start, by a newer build, on the saved prefs.
			UnityEngine.Object.DestroyImmediate(lUser.gameObject);
			// Raising the version to 3 makes the saved 2 be reported through
			// OnLoadedNewLocalDataStructureVersion instead of a fresh install.
			GameUser.s_LocalVersion = 3;
			GameUser lNewer = Start();
			Assert.Equal(new[] { "NewLocalVersion 2" }, lNewer.m_Events);

			// Pointed at another server: the local data goes.
			UnityEngine.Object.DestroyImmediate(lNewer.gameObject);
			// The new server object reports Live, unlike the Local saved before, so the user flags
			// a server change, starts as a fresh install and records Live.
			FuzzNetterManager.Reset();
			FuzzNetterManager.Instance.GetFuzzNetter().ServerType = "Live";
			GameUser lMoved = Start();
			Assert.True(lMoved.ServerTypeHasChanged);
			Assert.Equal(new[] { "FreshInstall" }, lMoved.m_Events);
			Assert.Equal("Live", FuzzNetterManager.Instance.GetFuzzNetter().Download("UserBase").Content["User.PreviousServer"]);
			Assert.Empty(m_Errors);
		}

		[Fact]
		public void U2_LocalSettingsOfEachTypeSaveOncePerFrame()
		{
			GameUser lUser = Start();
			lUser.m_SavingEnabled = false;
			lUser.SetSetting("Name", "Ann");
			lUser.SetSetting("Level", 4);
			lUser.SetSetting("Volume", 0.5f);
			lUser.SetSetting("Ratio", 0.1);
			lUser.SetSetting("Music", true);
			lUser.SetSetting("Score", 12345678901L);
			lUser.SetSetting("Boxed", (object)7L);
			// A char has no supported storage type, so the object overload logs an error.
			lUser.SetSetting("Bad", (object)'c');
			Assert.Contains("[User] [UserBase] Unsupported type for SetSetting(object overload): System.Char", m_Errors);
			string lName; int lLevel; float lVolume; double lRatio; bool lMusic; long lScore, lBoxed, lMissing;
			Assert.True(lUser.GetSetting("Name", out lName) & lUser.GetSetting("Level", out lLevel) & lUser.GetSetting("Volume", out lVolume));
			Assert.True(lUser.GetSetting("Ratio", out lRatio) & lUser.GetSetting("Music", out lMusic) & lUser.GetSetting("Score", out lScore) & lUser.GetSetting("Boxed", out lBoxed));
			// Doubles round-trip at float precision: 0.1 reads back as (double)0.1f.
			Assert.Equal(new object[] { "Ann", 4, 0.5f, (double)0.1f, true, 12345678901L, 7L }, new object[] { lName, lLevel, lVolume, lRatio, lMusic, lScore, lBoxed });
			Assert.False(lUser.GetSetting("None", out lMissing));
			// A missing key returns false and sets the out value to -1.
			Assert.Equal(-1, lMissing);

			// Level is 4: adding 1 gives 5, subtracting 6 would go below zero and returns -1
			// leaving 5, and subtracting 4 gives 1.
			Assert.Equal(5, lUser.IncrementSetting("Level", 1));
			Assert.Equal(-1, lUser.DecrementSetting("Level", 6));
			Assert.Equal(1, lUser.DecrementSetting("Level", 4));
			lUser.DeleteKey("Name");
			Assert.False(lUser.HasKey("Name"));

			// Saving waits while it is disabled, then the next LateUpdate saves.
			StandIn.PlayFrame();
			Assert.DoesNotContain("Volume", SavedPrefs());
			lUser.m_SavingEnabled = true;
			StandIn.PlayFrame();
			Assert.Contains("Volume", SavedPrefs());

			// Channels are scaled to bytes, so 0.5 gives 128 and 0.2 gives 51; parsing is expected
			// to return alpha 255 whatever the string holds.
			Assert.Equal("RGBA(255, 128, 0, 51)", lUser.ColorToString(new Color(1f, 0.5f, 0f, 0.2f)));
			Color32 lColor = lUser.StringToColor("RGBA(10, 20, 30, 40)");
			Assert.Equal("RGBA(10, 20, 30, 255)", lColor.ToString());

			// The keys are still cleared, yet an error mentioning NotImplemented is expected in
			// the log.
			lUser.DeleteKeyAll();
			Assert.False(lUser.HasKey("Level"));
			Assert.Contains(m_Errors, e => e.Contains("NotImplemented"));
		}

		[Fact]
		public void U3_CloudSettingsSyncOnTheNextLateUpdateAndAreChecked()
		{
			GameUser lUser = Start();
			// The value is in the local cloud document at once but reaches the server only on the
			// next frame's sync.
			lUser.SetSettingCloud("Coins", 5);
			Assert.True(lUser.IsKeyInCloudDocument("Coins"));
			Assert.Null(Server("Coins"));
			StandIn.PlayFrame();
			Assert.Equal(5, Server("Coins"));
			// From 5: adding 3 gives 8, subtracting 9 would go below zero and returns -1 leaving
			// 8, and subtracting 2 gives 6.
			Assert.Equal(8, lUser.IncrementSettingCloud("Coins", 3));
			Assert.Equal(-1, lUser.DecrementSettingCloud("Coins", 9));
			Assert.Equal(6, lUser.DecrementSettingCloud("Coins", 2));
			StandIn.PlayFrame();
			Assert.Equal(6, Server("Coins"));
			Assert.Empty(m_Errors);

			// Three misuses, each logged once: a string for the int key Coins, the local setter on
			// a cloud key, and the cloud setter on Gems, which is not a cloud key yet.
			lUser.SetSettingCloud("Coins", "many");
			lUser.SetSetting("Coins", 1);
			lUser.SetSettingCloud("Gems", 1);
			Assert.Equal(new[]
			{
				"[User] CloudPrefSanity Type Does not match. Key: Coins Expected Type: Int32 Found type: String",
				"[User] CloudPrefSanity using non-cloud function for cloud key: Coins",
				"[User] CloudPrefSanity using cloud function for non-cloud key: Gems"
			}, m_Errors);
			// Gems is added twice and then both keys are forced, yet the error count stays at
			// three; the frame then syncs the Coins value 1 written through the local setter.
			lUser.AddCloudKeyValidation(new CloudPref { m_Key = "Gems", m_DataType = typeof(int) });
			lUser.AddCloudKeyValidation(new CloudPref { m_Key = "Gems", m_DataType = typeof(int) });
			lUser.Force(new List<CloudPref> { new CloudPref { m_Key = "Coins", m_DataType = typeof(int) }, new CloudPref { m_Key = "Gems", m_DataType = typeof(int) } });
			StandIn.PlayFrame();
			Assert.Equal(1, Server("Coins"));
			Assert.Equal(3, m_Errors.Count);

			// Periodic: another device's change is fetched once the period has passed.
			m_Server.UploadFromOtherDevice("UserBase", 1, new Dictionary<string, object> { { "Gems", 9 } });
			// Within the 30 second CloudSyncPeriod nothing is fetched; a 31 second frame passes
			// it, and the download then waits to be processed.
			StandIn.PlayFrame();
			Assert.Equal(SyteNix.eCloudActionRequired.None, lUser.CloudActionRequired);
			StandIn.PlayFrame(31f);
			Assert.Equal(SyteNix.eCloudActionRequired.ProcessDownloadedDataPending, lUser.CloudActionRequired);
		}

		[Fact]
		public void U4_AnotherDevicesDataIsDownloadedProcessedAndApplied()
		{
			GameUser lUser = Start();
			// After apply, Coins and the new Title key are taken from the upload, but the uploaded
			// AccountVersion 99 is expected not to replace the local 2.
			m_Server.UploadFromOtherDevice("UserBase", 1, new Dictionary<string, object> { { "Coins", 50 }, { "AccountVersion", 99 }, { "Title", "Hero" } });
			List<bool> lRan = new List<bool>();
			// The first forced sync downloads and leaves processing pending. A second force while
			// pending reports false at once, and the first callback reports true only when
			// processing runs.
			lUser.CloudSyncForce(r => lRan.Add(r));
			Assert.Equal(SyteNix.eCloudActionRequired.ProcessDownloadedDataPending, lUser.CloudActionRequired);
			lUser.CloudSyncForce(r => lRan.Add(r));
			Assert.Equal(new[] { false }, lRan);
			lUser.ProcessDownloadedData();
			Assert.Equal(new[] { false, true }, lRan);
			Assert.Equal(SyteNix.eCloudActionRequired.DownloadedDataReady, lUser.CloudActionRequired);
			// Applying copies the data into local settings, fires Cloud_OnDataDownloaded and
			// clears the pending action.
			lUser.ApplyDownloadedData();
			int lCoins, lVersion;
			string lTitle;
			Assert.True(lUser.GetSetting("Coins", out lCoins) & lUser.GetSetting("AccountVersion", out lVersion) & lUser.GetSetting("Title", out lTitle));
			Assert.Equal(new object[] { 50, 2, "Hero" }, new object[] { lCoins, lVersion, lTitle });
			Assert.Equal(new[] { "FreshInstall", "Downloaded" }, lUser.m_Events);
			Assert.Equal(SyteNix.eCloudActionRequired.None, lUser.CloudActionRequired);
			Assert.Empty(m_Errors);
		}

		[Theory]
		[InlineData(true, 50, 50)]
		[InlineData(false, 10, 10)]
		public void U5_AConflictEndsWithTheChosenDocument(bool lPreferRemote, int lLocalAfter, int lServerAfter)
		{
			// Local Coins 10 against the uploaded 50 conflicts; choosing remote needs an apply
			// step and gives 50 on both sides, while choosing local ends at None with 10 on both
			// sides.
			GameUser lUser = Start();
			lUser.m_SavingEnabled = false;
			lUser.m_PreferRemote = lPreferRemote;
			lUser.SetSettingCloud("Coins", 10);
			m_Server.UploadFromOtherDevice("UserBase", 1, new Dictionary<string, object> { { "Coins", 50 } });
			lUser.CloudSyncForce();
			lUser.ProcessDownloadedData();
			Assert.Equal("Conflict 10 50", lUser.m_Events[1]);
			if (lPreferRemote)
			{
				Assert.Equal(SyteNix.eCloudActionRequired.DownloadedDataReady, lUser.CloudActionRequired);
				lUser.ApplyDownloadedData();
			}
			Assert.Equal(SyteNix.eCloudActionRequired.None, lUser.CloudActionRequired);
			int lCoins;
			lUser.GetSetting("Coins", out lCoins);
			Assert.Equal(lLocalAfter, lCoins);
			Assert.Equal(lServerAfter, Server("Coins"));
			Assert.Empty(m_Errors);
		}

		[Fact]
		public void U6_OlderDataIsUpgradedNewerDataOrARefusedClientAsksForAnUpdate()
		{
			GameUser lUser = Start();
			// Data saved under cloud version 0 is older than the current 1, so processing calls
			// Cloud_OnDataRequiresUpgrade.
			m_Server.UploadFromOtherDevice("UserBase", 0, new Dictionary<string, object> { { "Coins", 4 } });
			// An upgrade the game does not store ends the sync with nothing applied.
			lUser.m_DeclineUpgrade = true;
			lUser.CloudSyncForce();
			lUser.ProcessDownloadedData();
			Assert.Equal(SyteNix.eCloudActionRequired.None, lUser.CloudActionRequired);
			int lCoins;
			lUser.GetSetting("Coins", out lCoins);
			Assert.Equal(0, lCoins);
			lUser.m_DeclineUpgrade = false;
			// With the upgrade stored, Coins 4 becomes 40 locally and the server document is
			// expected at version 1.
			lUser.CloudSyncForce();
			lUser.ProcessDownloadedData();
			lUser.ApplyDownloadedData();
			lUser.GetSetting("Coins", out lCoins);
			Assert.Equal(40, lCoins);
			Assert.Equal(1, m_Server.Download("UserBase").Version);

			// Version 5 is newer than the client's cloud version 1, so processing ends in
			// NotifyClientUpdateRequired, and forced syncs report false until UpdateNotified
			// clears it.
			m_Server.UploadFromOtherDevice("UserBase", 5, new Dictionary<string, object> { { "Coins", 7 } });
			lUser.CloudSyncForce();
			lUser.ProcessDownloadedData();
			Assert.Equal(SyteNix.eCloudActionRequired.NotifyClientUpdateRequired, lUser.CloudActionRequired);
			bool lRan = true;
			lUser.CloudSyncForce(r => lRan = r);
			Assert.False(lRan);
			lUser.UpdateNotified();
			Assert.Equal(SyteNix.eCloudActionRequired.None, lUser.CloudActionRequired);

			// A server minimum client version of 2 makes the forced sync end in the
			// update-required state on its own, adding the last ClientUpgradeRequired event.
			m_Server.MinimumClientVersion = 2;
			lUser.CloudSyncForce();
			Assert.Equal(new[] { "FreshInstall", "Upgrade 0", "Upgrade 0", "Downloaded", "ClientUpgradeRequired", "ClientUpgradeRequired" }, lUser.m_Events);
			Assert.Equal(SyteNix.eCloudActionRequired.NotifyClientUpdateRequired, lUser.CloudActionRequired);
			Assert.Empty(m_Errors);
		}

		[Fact]
		public void U7_UnreachableServerAndReinitialisingTheCloud()
		{
			GameUser lUser = Start();
			lUser.SetSettingCloud("Coins", 3);
			// With the server unreachable, the frame's sync fails, calls the error callback and
			// logs an error.
			m_Server.Reachable = false;
			StandIn.PlayFrame();
			Assert.Equal("Error Server Local can't be reached", lUser.m_Events[1]);
			Assert.Contains("[User] Cloud synchronization error type:FuzzNetError message: Server Local can't be reached", m_Errors);

			// With the cloud deinitialised, the key is not found and a forced sync reports false.
			lUser.DeinitialiseCloud();
			Assert.False(lUser.IsKeyInCloudDocument("Coins"));
			bool lRan = true;
			lUser.CloudSyncForce(r => lRan = r);
			Assert.False(lRan);
			// A new manager reads the cached document back, unsynced change included.
			m_Server.Reachable = true;
			lUser.InitialiseCloud(lUser.CreateCloudDocumentManager());
			Assert.True(lUser.IsKeyInCloudDocument("Coins"));
			// The Coins 3 that failed to upload earlier now reaches the server.
			lUser.CloudSyncForce();
			Assert.Equal(3, Server("Coins"));
		}
	}
}
