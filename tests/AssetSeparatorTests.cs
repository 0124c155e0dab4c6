/*
 * Tests for the asset separator's database player view, all against one fixture: a bundle "chars"
 * and, in Resources, a database plus a "Hero" prefab whose meshes and animation clip live only in
 * that bundle. A view is made from the database, and its load coroutine fills it from the bundle.
 * Load and LoadAsync then hand out prefab instances with the bundle's assets put back in place.
 * Unloading or destroying the view drains it again. Coroutines advance through PlayUntil and
 * StandIn.PlayFrame, and logged errors are checked in m_Errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrivaRo.LorraNor.Modules.AssetSeparatorModule;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class AssetSeparatorTests : BundleTest
	{
		/// <summary>
		/// The three objects the bundle stores. The prefab in Resources holds none of them, so a
		/// mesh or clip found on a served instance must have come from the bundle.
		/// </summary>
		private readonly Mesh m_Body = new Mesh { name = "Body" };
		private readonly Mesh m_Skin = new Mesh { name = "Skin" };
		private readonly AnimationClip m_Run = new AnimationClip { name = "Run", length = 2f };

		/// <summary>
		/// Bundle "chars" with its index, two meshes and a clip; in Resources the database and a
		/// prefab "chars/Hero" whose children take them.
		/// </summary>
		public AssetSeparatorTests()
		{
			// The index maps each resource path to its asset's path inside the bundle. It has no
			// entry for "Meshes/Lost", which the database still lists as bundled, so loading
			// reports that path as missing (checked in A2).
			BundleIndex lIndex = new BundleIndex();
			lIndex.ResourceBundlePathMap.Add("Meshes/Body", new BundleIndex.AssetEntry { m_ResourcePath = "Meshes/Body", m_BundlePath = "assets/chars/body.asset" });
			lIndex.ResourceBundlePathMap.Add("Meshes/Skin", new BundleIndex.AssetEntry { m_ResourcePath = "Meshes/Skin", m_BundlePath = "assets/chars/skin.asset" });
			lIndex.ResourceBundlePathMap.Add("Anims/Run", new BundleIndex.AssetEntry { m_ResourcePath = "Anims/Run", m_BundlePath = "assets/chars/run.anim" });
			// The index is stored in the bundle as JSON text, at the path the database names in
			// m_BundleIndexPath.
			AssetBundle.Write(Path.Combine(m_Folder, "chars"), new Dictionary<string, UnityEngine.Object>
			{
				{ "assets/chars/index.txt", new TextAsset(JsonUtility.ToJson(lIndex)) { name = "index" } },
				{ "assets/chars/body.asset", m_Body },
				{ "assets/chars/skin.asset", m_Skin },
				{ "assets/chars/run.anim", m_Run }
			});

			AssetSeparatorDatabase lDatabase = ScriptableObject.CreateInstance<AssetSeparatorDatabase>();
			lDatabase.m_BundleIndexPath = "assets/chars/index.txt";
			// Only "Hero" carries IsGameObject. The four paths below are listed both as resource
			// files and as bundled assets, and A1 expects them back from ListAllResourceFiles in
			// this order.
			lDatabase.m_ResourceFiles.Add(new ResourceFile { m_ResourcePath = "Hero", m_Flags = ResourceFile.eFlags.IsGameObject });
			foreach (string lPath in new[] { "Meshes/Body", "Meshes/Skin", "Anims/Run", "Meshes/Lost" })
			{
				lDatabase.m_ResourceFiles.Add(new ResourceFile { m_ResourcePath = lPath });
				lDatabase.m_BundledAssetList.Add(lPath);
			}
			// Mesh entries are addressed by position: 0 is Body and 1 is Skin, which is what each
			// m_MeshEntryIndex below refers to.
			lDatabase.m_MeshDatabase.m_MeshEntries.Add(new MeshEntry { m_ReplacementMeshPath = "Meshes/Body" });
			lDatabase.m_MeshDatabase.m_MeshEntries.Add(new MeshEntry { m_ReplacementMeshPath = "Meshes/Skin" });
			MeshGameObject lMeshes = new MeshGameObject { m_ResourcePath = "Hero" };
			// Component paths are relative to the prefab root. "Body" is a MeshFilter child and
			// "Rig/Skin" a SkinnedMeshRenderer grandchild, matching the hierarchy built below.
			lMeshes.m_MeshFilterComponents.Add(new MeshComponent { m_MeshEntryIndex = 0, m_ComponentPath = "Body" });
			lMeshes.m_SkinnedMeshComponents.Add(new MeshComponent { m_MeshEntryIndex = 1, m_ComponentPath = "Rig/Skin" });
			lDatabase.m_MeshDatabase.MeshGameObjects.Add("Hero", lMeshes);
			lDatabase.m_AnimDatabase.m_AnimEntries.Add(new AnimationClipEntry { m_ClipName = "Run", m_ReplacementClipPath = "Anims/Run" });
			AnimationPrefabEntry lAnims = new AnimationPrefabEntry { m_ResourcePath = "Hero" };
			// The Animation on "Rig" gets clip entry 0 ("Run") both as its default clip and in its
			// clip list, which A3 checks through clip and GetClip.
			lAnims.m_Components.Add(new AnimationComponentEntry { m_ComponentPath = "Rig", m_RootAnimClipIndex = 0, m_AnimClipIndices = new List<int> { 0 } });
			lDatabase.m_AnimDatabase.AnimPrefabs.Add("Hero", lAnims);
			// The view finds the database by folder plus "/AssetSeparatorDatabase", as the error
			// text in A1 shows.
			Resources.Add("chars/AssetSeparatorDatabase", lDatabase);

			// The prefab's renderers have no mesh and its Animation no clip, so an instance with
			// them set shows the view put them there.
			GameObject lHero = new GameObject("Hero");
			new GameObject("Body").AddComponent<MeshFilter>().transform.parent = lHero.transform;
			GameObject lRig = new GameObject("Rig");
			lRig.AddComponent<Animation>();
			lRig.transform.parent = lHero.transform;
			new GameObject("Skin").AddComponent<SkinnedMeshRenderer>().transform.parent = lRig.transform;
			Resources.Add("chars/Hero", lHero);
			// This resource is not in the database at all, so the view is expected to fall back to
			// Resources for it.
			Resources.Add("chars/Other", new TextAsset("plain resource"));
		}

		[Fact]
		public void A1_ViewIsMadeFromTheDatabaseInResources()
		{
			// An unknown folder gives null and an error naming the path tried.
			Assert.Null(DatabasePlayerView.CreateAndInitialise("nobody", false));
			Assert.Contains("No database at path: nobody/AssetSeparatorDatabase", m_Errors);
			DatabasePlayerView lView = DatabasePlayerView.CreateAndInitialise("chars", false);
			Assert.False(lView.HasContextBeenLost);
			Assert.Equal(DatabasePlayerView.eBundleAssetState.Unloaded, lView.BundleAssetState);
			Assert.Equal(new[] { "Hero", "Meshes/Body", "Meshes/Skin", "Anims/Run", "Meshes/Lost" }, lView.ListAllResourceFiles());
			// A view added as a bare component, never initialised, reports its context as lost.
			Assert.True(new GameObject("bare").AddComponent<DatabasePlayerView>().HasContextBeenLost);
		}

		[Fact]
		public void A2_A3_A4_LoadServeAndUnloadTheBundlesAssets()
		{
			DatabasePlayerView lView = DatabasePlayerView.CreateAndInitialise("chars", true);
			List<float> lProgress = new List<float>();
			// Each progress report goes into lProgress; the last one must be 1.
			lView.StartCoroutine(lView.LoadAssetsFromBundle("chars", -1, 2, p => lProgress.Add(p)));
			PlayUntil(() => lView.BundleAssetState == DatabasePlayerView.eBundleAssetState.Loading);
			// Unloading while the load is still running is refused with an error, and the load
			// runs on to Loaded.
			lView.StartCoroutine(lView.UnloadBundleAssets());
			Assert.Contains("[AssetSeparator] UnloadBundleAssets can't be done before loading task has finished", m_Errors);
			PlayUntil(() => lView.BundleAssetState == DatabasePlayerView.eBundleAssetState.Loaded);
			Assert.Equal(1f, lProgress[lProgress.Count - 1]);
			Assert.Contains("[AssetSeparator] Expected resource in bundle at path: Meshes/Lost ", m_Errors);
			// The view is already loaded, so a second load throws. MoveNext is called directly
			// because an iterator runs none of its body until then.
			Assert.Throws<Exception>(() => lView.LoadAssetsFromBundle("chars").MoveNext());

			// A3: the prefab is instantiated once, under the inactive root, and combined.
			GameObject lHero = (GameObject)lView.Load("Hero", typeof(GameObject));
			Assert.Equal("Hero", lHero.name);
			Assert.False(lHero.activeInHierarchy);
			Assert.Equal("PrefabInstances", lHero.transform.parent.name);
			// lBody is compared by reference later with the result of Load("Meshes/Body").
			Mesh lBody = lHero.transform.Find("Body").GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal("Body", lBody.name);
			Assert.Equal("Skin", lHero.transform.Find("Rig/Skin").GetComponent<SkinnedMeshRenderer>().sharedMesh.name);
			Animation lAnimation = lHero.transform.Find("Rig").GetComponent<Animation>();
			Assert.Equal("Run", lAnimation.clip.name);
			Assert.Same(lAnimation.clip, lAnimation.GetClip("Run"));
			// The prefab in Resources stays untouched: only the instance gets the mesh.
			Assert.Null(((GameObject)Resources.Load("chars/Hero")).transform.Find("Body").GetComponent<MeshFilter>().sharedMesh);

			BrivaRo.TalnoDex.IResourceAdapterRequest lRequest = lView.LoadAsync("Hero", typeof(GameObject));
			PlayUntil(() => lRequest.IsDone());
			// LoadAsync of a prefab that has already been made gives the same instance, not a new
			// one.
			Assert.Same(lHero, lRequest.Asset);
			Assert.Same(lBody, lView.Load("Meshes/Body", typeof(Mesh)));
			// "Other" is not in the database, so both the sync and async paths fall back to the
			// plain resource at "chars/Other".
			Assert.Equal("plain resource", ((TextAsset)lView.Load("Other", typeof(TextAsset))).text);
			BrivaRo.TalnoDex.IResourceAdapterRequest lOther = lView.LoadAsync("Other", typeof(TextAsset));
			PlayUntil(() => lOther.IsDone());
			Assert.Equal("plain resource", ((TextAsset)lOther.Asset).text);

			// A4: unloading empties the view, a frame at a time.
			lView.StartCoroutine(lView.UnloadBundleAssets(1));
			PlayUntil(() => lView.BundleAssetState == DatabasePlayerView.eBundleAssetState.Unloaded);
			// Unity's overloaded == reports a destroyed object as null, so this checks that the
			// unload destroyed the instance.
			Assert.True(lHero == null);
			// With the bundle unloaded, Load makes a fresh instance straight from the prefab, with
			// no mesh.
			GameObject lAgain = (GameObject)lView.Load("Hero", typeof(GameObject));
			Assert.NotSame(lHero, lAgain);
			Assert.Null(lAgain.transform.Find("Body").GetComponent<MeshFilter>().sharedMesh);

			// Loading again lists the bundle's mesh among the loaded objects once more.
			lView.StartCoroutine(lView.LoadAssetsFromBundle("chars", -1, 2, p => lProgress.Add(p)));
			PlayUntil(() => lView.BundleAssetState == DatabasePlayerView.eBundleAssetState.Loaded);
			// FindObjectsOfTypeAll shows the reloaded mesh is a live object again.
			Assert.Contains(lView.Load("Meshes/Body", typeof(Mesh)), Resources.FindObjectsOfTypeAll(typeof(Mesh)));

			// Destroying the view drains what it holds.
			UnityEngine.Object.Destroy(lView);
			// Destroy takes effect on the frame played next. On that frame the view is expected to
			// release its instances and return to Unloaded.
			StandIn.PlayFrame();
			Assert.True(lAgain == null);
			Assert.Equal(DatabasePlayerView.eBundleAssetState.Unloaded, lView.BundleAssetState);
		}

		[Fact]
		public void A3_APrefabsMissingPartsAreReportedAndWaitingRequestsShareOneInstance()
		{
			// Replaces the prefab with a bare "Hero" that has neither the "Rig" nor the "Rig/Skin"
			// transform the databases expect.
			Resources.Add("chars/Hero", new GameObject("Hero"));
			DatabasePlayerView lView = DatabasePlayerView.CreateAndInitialise("chars", false);
			BrivaRo.TalnoDex.IResourceAdapterRequest lFirst = lView.LoadAsync("Hero", typeof(GameObject));
			BrivaRo.TalnoDex.IResourceAdapterRequest lSecond = lView.LoadAsync("Hero", typeof(GameObject));
			// Both requests are made before either finishes, and both must end with one shared
			// instance.
			PlayUntil(() => lFirst.IsDone() & lSecond.IsDone());
			Assert.Same(lFirst.Asset, lSecond.Asset);
			// The missing parts are reported as errors, not thrown, so the requests still
			// complete.
			Assert.Contains("[MeshCombine] Expected transform Rig/Skin to exist in prefab: Hero", m_Errors);
			Assert.Contains("[AnimCombine] Expected transform Rig to have animation component in prefab: Hero", m_Errors);
		}
	}
}
