using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BrivaRo;
using BrivaRo.LorraNor;
using BrivaRo.TalnoDex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Bundles "level1" (a mesh, depends on "pack.extra.hd", which depends on "shared"), "shared"
	/// (a text), "pack.extra.hd" and "broken" (depends on a missing one), their FuzzyManifest, which
	/// lists indirect dependencies too, their database, and a manager.
	/// </summary>
	public abstract class BundleTest : EngineTest
	{
		protected readonly AssetBundleManager m_Manager;
		protected readonly List<string> m_Errors = new List<string>();
		protected readonly Mesh m_Door;

		protected BundleTest()
		{
			// Collects only the message text of error-level logs. Tests assert either that nothing
			// was logged or that a given text was.
			Application.logMessageReceived += (c, s, t) => { if (t == LogType.Error) m_Errors.Add(c); };
			m_Door = new Mesh { name = "door", triangles = new[] { 0, 1, 2 } };
			AssetBundle.Write(Path.Combine(m_Folder, "level1"), new Dictionary<string, UnityEngine.Object> { { "assets/level1/door.asset", m_Door } });
			AssetBundle.Write(Path.Combine(m_Folder, "shared"), new Dictionary<string, UnityEngine.Object> { { "assets/shared/readme.txt", new TextAsset("shared text") { name = "readme" } } });
			AssetBundle.Write(Path.Combine(m_Folder, "pack.extra.hd"), new Dictionary<string, UnityEngine.Object>());
			AssetBundle.Write(Path.Combine(m_Folder, "broken"), new Dictionary<string, UnityEngine.Object>());
			new FuzzyManifest
			{
				BundleDependencies = new[]
				{
					new FuzzyManifest.BundleDependency { BundleName = "level1", Dependencies = new[] { "pack.extra.hd", "shared" } },
					new FuzzyManifest.BundleDependency { BundleName = "pack.extra.hd", Dependencies = new[] { "shared" } },
					new FuzzyManifest.BundleDependency { BundleName = "broken", Dependencies = new[] { "missing" } }
				}
			}.SaveFuzzyManifest(Path.Combine(m_Folder, AssetBundleManager.kFuzzyManifestName));

			AssetBundleDatabase lDatabase = ScriptableObject.CreateInstance<AssetBundleDatabase>();
			// level1's AssetVersion of 3 is read back through m_DatabaseInfo. pack.extra.hd is
			// stored as name pack.extra with variant hd. chars is listed, but no bundle file is
			// written for it.
			lDatabase.assetBundles = new[]
			{
				new AssetBundleInfo { Name = "level1", AssetVersion = 3 },
				new AssetBundleInfo { Name = "shared" },
				new AssetBundleInfo { Name = "pack.extra", Variant = "hd" },
				new AssetBundleInfo { Name = "chars" }
			};
			// The GameObject is new and active, so AddComponent sends Awake before AssetDatabase
			// and BundleFolder are set below. The first test reaches this same manager through
			// SingletonMonoBehaviour<AssetBundleManager>.Instance.
			m_Manager = new GameObject("Bundles").AddComponent<AssetBundleManager>();
			m_Manager.AssetDatabase = lDatabase;
			m_Manager.BundleFolder = m_Folder;
		}

		protected static void PlayUntil(Func<bool> lDone, int lMaxFrames = 20)
		{
			// Plays at most lMaxFrames frames and stops early once lDone holds. The final assert
			// turns a load that never finishes into a failed test instead of an endless loop.
			for (int i = 0; i < lMaxFrames && !lDone(); i++)
			{
				StandIn.PlayFrame();
			}
			Assert.True(lDone());
		}
	}

	public class AssetBundleTests : BundleTest
	{
		[Fact]
		public void L3_L9_BundleLoadsWithItsDependencyAndCountsReferences()
		{
			List<AssetBundleLoadedArgs> lDone = new List<AssetBundleLoadedArgs>();
			// The mixed-case name checks that lookup ignores case. Progress of 0 right after the
			// call shows that nothing loads before the first frame is played.
			LoadAssetBundleOperation lOperation = SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAssetBundle("Level1", -1, a => lDone.Add(a));
			Assert.Equal(0f, lOperation.Progress());
			PlayUntil(() => lDone.Count == 1);
			Assert.Equal(1f, lOperation.Progress());
			LoadedAssetBundle lLoaded = lDone[0].loadedBundle;
			Assert.Same(lOperation, lDone[0].operation);
			Assert.Equal(3, lLoaded.m_DatabaseInfo.AssetVersion);
			// Each load of level1 adds one to its own count and one to each dependency the
			// manifest lists for it. So after this first load all three counts are 1, and after
			// the second they are 2, with the same LoadedAssetBundle object handed back.
			Assert.Equal(1, lLoaded.m_ReferencedCount);
			string lError;
			Assert.Equal(1, m_Manager.GetLoadedAssetBundle("shared", out lError).m_ReferencedCount);
			Assert.Equal(1, m_Manager.GetLoadedAssetBundle("pack.extra.hd", out lError).m_ReferencedCount);

			m_Manager.LoadAssetBundle("level1", -1, a => lDone.Add(a));
			PlayUntil(() => lDone.Count == 2);
			Assert.Same(lLoaded, lDone[1].loadedBundle);
			Assert.Equal(2, lLoaded.m_ReferencedCount);
			Assert.Equal(2, m_Manager.GetLoadedAssetBundle("shared", out lError).m_ReferencedCount);
			Assert.Equal(2, m_Manager.GetLoadedAssetBundle("pack.extra.hd", out lError).m_ReferencedCount);

			// L9: lower-cased, the last dot parts the variant.
			m_Manager.LoadAssetBundle("Pack.Extra.HD", -1, a => lDone.Add(a));
			PlayUntil(() => lDone.Count == 3);
			Assert.Equal("pack.extra", lDone[2].loadedBundle.m_DatabaseInfo.Name);
			Assert.Equal("hd", lDone[2].loadedBundle.m_DatabaseInfo.Variant);
			Assert.Empty(m_Errors);
		}

		[Fact]
		public void L3_AMissingBundleOrDependencyEndsTheOperationWithAnError()
		{
			List<AssetBundleLoadedArgs> lDone = new List<AssetBundleLoadedArgs>();
			// One name has no bundle file, and the other names a bundle whose dependency is
			// missing. Both still invoke the callback, each with a null loadedBundle.
			LoadAssetBundleOperation lMissing = m_Manager.LoadAssetBundle("nothere", -1, a => lDone.Add(a));
			LoadAssetBundleOperation lBroken = m_Manager.LoadAssetBundle("broken", -1, a => lDone.Add(a));
			PlayUntil(() => lDone.Count == 2);
			Assert.All(lDone, a => Assert.Null(a.loadedBundle));
			Assert.True(lMissing.IsDone());
			Assert.Equal(0f, lMissing.Progress());
			Assert.Contains(m_Errors, e => e.Contains("nothere"));
			string lError;
			// The failed bundle is not kept as loaded, and the error text it returns names both
			// the missing dependency and the bundle.
			Assert.Null(m_Manager.GetLoadedAssetBundle("broken", out lError));
			Assert.Contains("missing", lError);
			Assert.Contains("broken", lError);
		}

		[Fact]
		public void L3_OperationsSharingAQueueRunInTurn()
		{
			List<string> lOrder = new List<string>();
			m_Manager.LoadAssetBundle("level1", 0, a => lOrder.Add("level1"));
			// Trace of shared's count: pack.extra.hd (queue -1) depends on shared, adding 1.
			// level1 depends on shared, adding 1. shared's own load adds 1. That gives 3 when its
			// callback runs last.
			m_Manager.LoadAssetBundle("shared", 0, a => lOrder.Add("shared " + a.loadedBundle.m_ReferencedCount));
			m_Manager.LoadAssetBundle("pack.extra.hd", -1, a => lOrder.Add("pack"));
			PlayUntil(() => lOrder.Count == 3);
			// The second in queue 0 starts only after the first is done.
			Assert.Equal(new[] { "level1", "pack", "shared 3" }, lOrder);
		}

		/// <summary>
		/// An empty behaviour that only hosts the coroutine below.
		/// </summary>
		private class Runner : MonoBehaviour
		{
		}

		private static IEnumerator WaitFor(AssetBundleLoadAssetOperation lOperation, List<UnityEngine.Object> lResult)
		{
			// The coroutine suspends on the operation itself, so the mesh is read only after the
			// runner's coroutine has resumed past it.
			yield return lOperation;
			lResult.Add(lOperation.GetAsset<Mesh>());
		}

		[Fact]
		public void L4_AssetLoadsAsyncForACoroutineAndSync()
		{
			List<AssetBundleLoadedArgs> lDone = new List<AssetBundleLoadedArgs>();
			AssetBundleLoadAssetOperation lOperation = m_Manager.LoadAssetAsync("level1", "door", typeof(Mesh), -1, a => lDone.Add(a));
			// Set after the load has started; the later check that it is still 2 shows the load
			// does not overwrite it.
			lOperation.Priority = 2;
			Assert.Null(lOperation.Asset);
			List<UnityEngine.Object> lResult = new List<UnityEngine.Object>();
			new GameObject("runner").AddComponent<Runner>().StartCoroutine(WaitFor(lOperation, lResult));
			PlayUntil(() => lResult.Count == 1);
			Mesh lMesh = (Mesh)lResult[0];
			Assert.Equal("door", lMesh.name);
			Assert.Equal(new[] { 0, 1, 2 }, lMesh.triangles);
			// Asking the same operation for a different type gives null rather than the mesh.
			Assert.Null(lOperation.GetAsset<TextAsset>());
			Assert.Equal(1f, lOperation.Progress());
			Assert.Equal(2, lOperation.Priority);
			PlayUntil(() => lDone.Count == 1);

			// The bundle is already loaded, so a sync load by full asset path gives the very same
			// mesh instance. The next line finds the text asset by its short name alone.
			Assert.Same(lMesh, m_Manager.LoadAssetSync("level1", "assets/level1/door.asset", typeof(Mesh)));
			Assert.Equal("shared text", ((TextAsset)m_Manager.LoadAssetSync("shared", "readme", typeof(TextAsset))).text);
			Assert.Empty(m_Errors);
			// A failed sync load returns null and logs the exact message checked on the next line.
			Assert.Null(m_Manager.LoadAssetSync("level1", "nothing", typeof(Mesh)));
			Assert.Contains("No asset nothing of type UnityEngine.Mesh in asset bundle level1", m_Errors);
			Assert.Null(m_Manager.LoadAssetSync("nothere", "door", typeof(Mesh)));
			Assert.Contains(m_Errors, e => e.StartsWith("Failed to load asset bundle nothere"));
		}

		[Fact]
		public void L5_SceneLoadsSingleOrAdditiveAndWaitsForActivation()
		{
			AssetBundleLoadOperation lArena = m_Manager.LoadLevelAsync("level1", "Arena", false);
			// With activation held back, the scene stays at 0.9 progress and not done for five
			// frames, until activation is allowed again.
			lArena.AllowSceneActivation = false;
			StandIn.PlayFrames(5);
			Assert.False(lArena.IsDone());
			Assert.Equal(0.9f, lArena.Progress());
			lArena.AllowSceneActivation = true;
			PlayUntil(() => lArena.IsDone());
			Assert.Equal(new[] { "Arena" }, SceneManager.loadedSceneNames);

			// Additive load keeps Arena beside Shop; the non-additive Menu load below then
			// replaces both scenes.
			AssetBundleLoadOperation lShop = m_Manager.LoadLevelAsync("level1", "Shop", true);
			PlayUntil(() => lShop.IsDone());
			Assert.Equal(new[] { "Arena", "Shop" }, SceneManager.loadedSceneNames);
			Assert.Equal(2, SceneManager.sceneCount);
			AssetBundleLoadOperation lMenu = m_Manager.LoadLevelAsync("level1", "Menu", false);
			PlayUntil(() => lMenu.IsDone());
			Assert.Equal(new[] { "Menu" }, SceneManager.loadedSceneNames);
		}

		[Fact]
		public void L6_L8_ResourceAdapterOverBundlesAndUnload()
		{
			AssetBundleResourceAdapter lAdapter = new AssetBundleResourceAdapter("level1");
			// The adapter reports no bundle loaded until LoadBundle has been called and played to
			// completion.
			Assert.False(lAdapter.IsBundleLoaded());
			LoadAssetBundleOperation lBundle = lAdapter.LoadBundle();
			PlayUntil(() => lBundle.IsDone());
			Assert.True(lAdapter.IsBundleLoaded());
			IResourceAdapterRequest lRequest = lAdapter.LoadAsync("door", typeof(Mesh));
			PlayUntil(() => lRequest.IsDone());
			Mesh lMesh = (Mesh)lRequest.Asset;
			Assert.Same(lMesh, lAdapter.Load("door", typeof(Mesh)));

			// L8: unloading with its objects destroys the assets; the bundle counts as not loaded,
			// and the next load reads the file again.
			lBundle.GetLoadedAssetBundle().Unload(true);
			// The engine's overloaded == makes a destroyed object compare equal to null, although
			// the reference itself is still held.
			Assert.True(lMesh == null);
			Assert.False(lAdapter.IsBundleLoaded());
			List<AssetBundleLoadedArgs> lDone = new List<AssetBundleLoadedArgs>();
			m_Manager.LoadAssetBundle("level1", -1, a => lDone.Add(a));
			PlayUntil(() => lDone.Count == 1);
			// Reloading reads the file again, giving a new LoadedAssetBundle whose count starts
			// again at 1.
			Assert.NotSame(lBundle.GetLoadedAssetBundle(), lDone[0].loadedBundle);
			Assert.Equal(1, lDone[0].loadedBundle.m_ReferencedCount);
			// The adapter loads from the reloaded bundle, which gives a live mesh of the same
			// name.
			Assert.Equal("door", lAdapter.Load("door", typeof(Mesh)).name);
		}
	}
}
