/*
 * Gives UserBase a concrete user. Its Awake runs the base Awake, then Initialise with Unity's
 * logger, a PlayerPrefsAdaptor and a single int CloudPref named Coins. Its overrides record each
 * load and cloud event as text in m_Events, settle every conflict with the server's document and
 * store upgrade content as it came.
 */
using System;
using System.Collections.Generic;
using FuzzNetClient;
using FuzzNetClient.CloudDocument.Core;
using SyteNix;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// The game's user class: initialised from its Awake, takes the server's side in a conflict.
	/// </summary>
	public class ExampleUser : UserBase<ExampleUser>
	{
		/// <summary>
		/// Lines are appended in the order the overrides are called; Program prints the whole list,
		/// and later only its last entry.
		/// </summary>
		public List<string> m_Events = new List<string>();

		protected override void Awake()
		{
			base.Awake();
			Initialise(Debug.unityLogger, new PlayerPrefsAdaptor(), new List<CloudPref> { new CloudPref { m_Key = "Coins", m_DataType = typeof(int) } });
		}

		protected override void OnLoadedNewLocalDataStructureVersion(int lPreviousVersion) { m_Events.Add("new local data version after " + lPreviousVersion); }
		protected override void OnLoadedFreshInstall() { m_Events.Add("fresh install"); }
		protected override bool IsSavingEnabled() { return true; }
		protected override int LocalDataStructureVersion { get { return 1; } }
		/// <summary>
		/// Program's upload from another device also uses version 1, so the server document it
		/// writes carries this same version.
		/// </summary>
		public override int CloudDataStructureVersion { get { return 1; } }
		public override float CloudSyncPeriod { get { return 60f; } }
		protected override void Cloud_OnDataDownloaded() { m_Events.Add("cloud data downloaded"); }
		protected override void Cloud_OnClientUpgradeRequired() { m_Events.Add("client upgrade required"); }
		protected override void Cloud_OnSynchronisationError(FuzzNetError lError) { m_Events.Add("sync error: " + lError.message); }
		/// <summary>
		/// The remote document is handed back just as it arrived, so this user never keeps its
		/// local side.
		/// </summary>
		protected override void Cloud_OnConflictOccurred(CloudDocument lLocal, CloudDocument lRemote, Action<CloudDocument> lAccept) { lAccept(lRemote); }
		/// <summary>
		/// The content is stored unchanged, whatever lSavedVersion is.
		/// </summary>
		protected override void Cloud_OnDataRequiresUpgrade(int lSavedVersion, Dictionary<string, object> lContent, Action<Dictionary<string, object>> lStore) { lStore(lContent); }
	}
}
