/*
 * Runs five demonstrations in a fixed order inside a throwaway folder that also serves as the
 * persistent data path: asset bundles with a dependency manifest and an AssetSeparator database,
 * the cloud user, the MoonBug overlay driven by simulated keys and clicks, attribute validation,
 * and a unique id from the local server. Each step calls StandIn.PlayFrame until what it waits on
 * is done, and prints its results through Say. The folder is deleted at the end even when a step
 * throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrivaRo.LorraNor;
using BrivaRo.LorraNor.Modules.AssetSeparatorModule;
using FuzzNetClient;
using FuzzNetStaticDataEditor;
using UnityEngine;
using ZenveVio.Validation;

namespace Example
{
	/// <summary>
	/// Does the host's part: builds one stand-in scene with the real classes, fills Resources,
	/// writes bundles and their FuzzyManifest, plays frames and a player's input, and prints what
	/// each part did.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// The values give the attributes something to judge: "ax" has 2 characters against
		/// StringMinLength(3), and m_Damage holds a 0 beside a 4 under GteInt(1).
		/// </summary>
		private class Weapon
		{
			[StringMinLength(3)]
			public string m_Name = "ax";
			[GteInt(1)]
			public int[] m_Damage = { 4, 0 };
		}

		private static void Say(string lLine)
		{
			Console.WriteLine("* " + lLine);
		}

		public static void Main()
		{
			// The "N" Guid format gives 32 hex digits with no hyphens, so each run gets its own
			// folder.
			string lFolder = Path.Combine(Path.GetTempPath(), "game-example-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(lFolder);
			// The PlayerPrefs.json that User checks and the bundle files written in Bundles both
			// land in this folder, so the finally block removes them too.
			Application.persistentDataPath = lFolder;
			try
			{
				// It is created before the steps, so it is already in the scene for every frame
				// they play.
				new GameObject("MoonBug").AddComponent<MoonBug>();
				Bundles(lFolder);
				User();
				Overlay();
				Validation();
				UniqueId();
			}
			finally
			{
				// Runs even when a step throws, and deletes the folder with everything in it.
				Directory.Delete(lFolder, true);
			}
		}

		private static void Bundles(string lFolder)
		{
			// Bundle "chars" (separated meshes and their index) depends on "shared" (a text).
			BundleIndex lIndex = new BundleIndex();
			// Maps the Resources path Meshes/Body to the bundle path of the mesh written just
			// below; the AssetSeparator database further down uses the same key.
			lIndex.ResourceBundlePathMap.Add("Meshes/Body", new BundleIndex.AssetEntry { m_ResourcePath = "Meshes/Body", m_BundlePath = "assets/chars/body.asset" });
			AssetBundle.Write(Path.Combine(lFolder, "chars"), new Dictionary<string, UnityEngine.Object>
			{
				{ "assets/chars/index.txt", new TextAsset(JsonUtility.ToJson(lIndex)) { name = "index" } },
				{ "assets/chars/body.asset", new Mesh { name = "Body", triangles = new[] { 0, 1, 2, 2, 1, 3 } } }
			});
			AssetBundle.Write(Path.Combine(lFolder, "shared"), new Dictionary<string, UnityEngine.Object> { { "assets/shared/credits.txt", new TextAsset("Made with the stand-in") { name = "credits" } } });
			// Records that chars needs shared, under kFuzzyManifestName in the same folder the
			// manager below is given as BundleFolder.
			new FuzzyManifest { BundleDependencies = new[] { new FuzzyManifest.BundleDependency { BundleName = "chars", Dependencies = new[] { "shared" } } } }
				.SaveFuzzyManifest(Path.Combine(lFolder, AssetBundleManager.kFuzzyManifestName));

			AssetBundleDatabase lBundles = ScriptableObject.CreateInstance<AssetBundleDatabase>();
			lBundles.assetBundles = new[] { new AssetBundleInfo { Name = "chars", AssetVersion = 2 }, new AssetBundleInfo { Name = "shared", AssetVersion = 1 } };
			AssetBundleManager lManager = new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
			lManager.AssetDatabase = lBundles;
			lManager.BundleFolder = lFolder;

			// The AssetSeparator database and the prefab whose mesh lives in the bundle.
			AssetSeparatorDatabase lDatabase = ScriptableObject.CreateInstance<AssetSeparatorDatabase>();
			lDatabase.m_BundleIndexPath = "assets/chars/index.txt";
			lDatabase.m_ResourceFiles.Add(new ResourceFile { m_ResourcePath = "Hero", m_Flags = ResourceFile.eFlags.IsGameObject });
			lDatabase.m_ResourceFiles.Add(new ResourceFile { m_ResourcePath = "Meshes/Body" });
			lDatabase.m_BundledAssetList.Add("Meshes/Body");
			// This is mesh entry 0, which Hero's Body component refers to by index below; its
			// replacement path is the bundle index key above.
			lDatabase.m_MeshDatabase.m_MeshEntries.Add(new MeshEntry { m_ReplacementMeshPath = "Meshes/Body" });
			MeshGameObject lHeroMeshes = new MeshGameObject { m_ResourcePath = "Hero" };
			lHeroMeshes.m_MeshFilterComponents.Add(new MeshComponent { m_MeshEntryIndex = 0, m_ComponentPath = "Body" });
			lDatabase.m_MeshDatabase.MeshGameObjects.Add("Hero", lHeroMeshes);
			// Both Resources entries sit under chars/, the same name later passed to
			// DatabasePlayerView.CreateAndInitialise.
			Resources.Add("chars/AssetSeparatorDatabase", lDatabase);
			GameObject lHero = new GameObject("Hero");
			// Body gets a MeshFilter with no mesh, so a mesh on it after loading shows that the
			// replacement took place.
			new GameObject("Body").AddComponent<MeshFilter>().transform.parent = lHero.transform;
			Resources.Add("chars/Hero", lHero);

			AssetBundleLoadedArgs lLoaded = null;
			// Both loads are only started here; chars is requested alone, and the report below
			// checks whether shared was loaded with it.
			lManager.LoadAssetBundle("chars", -1, a => lLoaded = a);
			AssetBundleLoadAssetOperation lCredits = lManager.LoadAssetAsync("shared", "credits", typeof(TextAsset), -1, null);
			while (lLoaded == null || !lCredits.IsDone())
			{
				StandIn.PlayFrame();
			}
			string lError;
			Say(string.Format("bundle {0} loaded (database AssetVersion {1}) with its dependency shared loaded: {2}", lLoaded.bundleName, lLoaded.loadedBundle.m_DatabaseInfo.AssetVersion, lManager.GetLoadedAssetBundle("shared", out lError) != null));
			Say("asset credits from bundle shared: \"" + lCredits.GetAsset<TextAsset>().text + "\"");

			DatabasePlayerView lView = DatabasePlayerView.CreateAndInitialise("chars", false);
			lView.StartCoroutine(lView.LoadAssetsFromBundle("chars", -1, -1, p => Say("separated assets loading: " + p)));
			// Frames are played until the view reports its bundle assets loaded, while the
			// progress callback above prints along the way.
			while (lView.BundleAssetState != DatabasePlayerView.eBundleAssetState.Loaded)
			{
				StandIn.PlayFrame();
			}
			// Trace: the Body MeshComponent names mesh entry 0, whose path Meshes/Body the bundle
			// index maps to assets/chars/body.asset, the Mesh written with 6 triangle indices.
			GameObject lInstance = (GameObject)lView.Load("Hero", typeof(GameObject));
			Mesh lMesh = lInstance.transform.Find("Body").GetComponent<MeshFilter>().sharedMesh;
			Say(string.Format("prefab Hero from the DatabasePlayerView: child Body now has mesh {0} ({1} triangle indices) from the bundle", lMesh.name, lMesh.triangles.Length));
		}

		private static void User()
		{
			FuzzNetter lServer = FuzzNetterManager.Instance.GetFuzzNetter();
			ExampleUser lUser = new GameObject("User").AddComponent<ExampleUser>();
			// Volume is a plain setting, while Coins is the one CloudPref that ExampleUser
			// registers and goes through the cloud setter.
			lUser.SetSetting("Volume", 0.8f);
			lUser.SetSettingCloud("Coins", 120);
			StandIn.PlayFrame();
			Say("user: " + string.Join(", ", lUser.m_Events) + "; settings saved to " + Path.Combine(Application.persistentDataPath, "PlayerPrefs.json") + ": " + File.Exists(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
			Say("cloud value Coins on the server after the next LateUpdate: " + lServer.Download("UserBase").Content["Coins"]);

			lServer.UploadFromOtherDevice("UserBase", 1, new Dictionary<string, object> { { "Coins", 300 }, { "Title", "Dragon Slayer" } });
			lUser.CloudSyncForce();
			Say("after another device's upload, sync state: " + lUser.CloudActionRequired);
			// Processing comes before applying, and the applied values are then read back through
			// GetSetting.
			lUser.ProcessDownloadedData();
			lUser.ApplyDownloadedData();
			int lCoins;
			string lTitle;
			lUser.GetSetting("Coins", out lCoins);
			lUser.GetSetting("Title", out lTitle);
			Say(string.Format("downloaded and applied: Coins {0}, Title \"{1}\" ({2})", lCoins, lTitle, lUser.m_Events.Last()));
		}

		private static void Overlay()
		{
			MoonBug.Log("[Example] overlay ready");
			// Both keys are held down together for one frame, then released.
			Input.SetKey(KeyCode.RightAlt, true);
			Input.SetKey(KeyCode.Alpha0, true);
			StandIn.PlayFrame();
			Input.SetKey(KeyCode.RightAlt, false);
			Input.SetKey(KeyCode.Alpha0, false);
			// Each drawn record of kind Button is printed as [text].
			Say("MoonBug menu after Right Alt + 0: " + string.Join(" ", GUI.drawn.Where(r => r.kind == "Button").Select(r => "[" + r.text + "]")));
			// Tagged lines sit on their own pages, which the Filter tab shows.
			foreach (string lClick in new[] { "Console", "Filter", "User", "Example", "Console" })
			{
				GUI.Click(lClick);
				// Two frames are played after each click before the next one.
				StandIn.PlayFrames(2);
			}
			List<string> lLines = GUI.drawn.Where(r => r.kind == "TextArea").Select(r => r.text).ToList();
			Say("MoonBug console, " + lLines.Count + " log lines; the last three:");
			// With fewer than three lines, Skip gets a count of zero or less and keeps them all.
			foreach (string lLine in lLines.Skip(lLines.Count - 3))
			{
				Say("    " + lLine);
			}
		}

		private static void Validation()
		{
			ValidationResult lResult = Validator.Validate(new Weapon());
			Say("Validator.Validate(weapon): valid " + lResult.Valid + ", log:");
			// TrimEnd drops the trailing newline so no empty last line is printed, and the
			// per-line TrimEnd removes any \r left by \r\n endings.
			foreach (string lLine in lResult.Log.TrimEnd().Split('\n'))
			{
				Say("    " + lLine.TrimEnd());
			}
		}

		private static void UniqueId()
		{
			try
			{
				Say("FuzzNetUniqueIdProvider.GetUniqueId(): " + FuzzNetUniqueIdProvider.GetUniqueId());
			}
			catch (System.Net.WebException e)
			{
				Say("FuzzNet server stand-in is not running on localhost:5000 (" + e.Message + "), no unique id");
			}
		}
	}
}
