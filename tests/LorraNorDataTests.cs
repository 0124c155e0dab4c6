/*
 * Tests for the bundle data types, mostly by writing JSON with JsonUtility and reading it back.
 * They cover lookups in AssetBundleDatabase by full name or by name and variant, both before play
 * and once playing. They also cover the migration of legacy module data in AssetBundleInfo and
 * FuzzyManifest's parsing, queries and saving. Finally they check the JSON round trips of the
 * asset separator's databases, index and flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrivaRo.LorraNor;
using BrivaRo.LorraNor.Modules.AssetSeparatorModule;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class LorraNorDataTests : EngineTest
	{
		/// <summary>
		/// Builds a database from "name|variant" strings. No "|" leaves Variant null, a trailing
		/// "|" as in "ui|" gives an empty variant, and every bundle gets an empty module list.
		/// </summary>
		private static AssetBundleDatabase Database(params string[] lFullNames)
		{
			AssetBundleDatabase lDatabase = ScriptableObject.CreateInstance<AssetBundleDatabase>();
			List<AssetBundleInfo> lInfos = new List<AssetBundleInfo>();
			foreach (string lFullName in lFullNames)
			{
				string[] lParts = lFullName.Split('|');
				lInfos.Add(new AssetBundleInfo { Name = lParts[0], Variant = lParts.Length > 1 ? lParts[1] : null, EnabledModuleInfo = new ModuleInfo[0] });
			}
			lDatabase.assetBundles = lInfos.ToArray();
			return lDatabase;
		}

		[Fact]
		public void L1_LookupsScanWhenNotPlayingAndUseADictionaryBuiltOnceWhenPlaying()
		{
			// Entries 1 and 2 are both "ui" with no variant, one null and one empty, so they clash
			// once null and "" are treated alike.
			AssetBundleDatabase lDatabase = Database("ui|hd", "ui", "ui|", "maps");
			// Full names join name and variant with a dot. "ui" alone matches entry 1, the first
			// of the two clashing entries.
			Assert.Same(lDatabase.assetBundles[0], lDatabase.FindBundleInfoFullName("ui.hd"));
			Assert.Same(lDatabase.assetBundles[1], lDatabase.FindBundleInfoFullName("ui"));
			Assert.Null(lDatabase.FindBundleInfoFullName("ui.sd"));
			// Not playing: a scan, which sees later edits.
			Assert.Same(lDatabase.assetBundles[1], lDatabase.FindBundleInfoNameVariant("ui", ""));
			lDatabase.assetBundles[3].Name = "levels";
			Assert.Same(lDatabase.assetBundles[3], lDatabase.FindBundleInfoNameVariant("levels", null));

			List<string> lErrors = new List<string>();
			// Collects the condition text of each error logged from here on.
			Application.logMessageReceived += (c, s, t) => { if (t == LogType.Error) lErrors.Add(c); };
			// Playing one frame moves the lookups onto the dictionary path.
			StandIn.PlayFrame();
			// The dictionary keeps the first of the duplicates and logs one error for the second;
			// null and "" still find the same entry.
			Assert.Same(lDatabase.assetBundles[1], lDatabase.FindBundleInfoNameVariant("ui", null));
			Assert.Same(lDatabase.assetBundles[0], lDatabase.FindBundleInfoNameVariant("ui", "hd"));
			Assert.Null(lDatabase.FindBundleInfoNameVariant("nothing", ""));
			Assert.Equal(new[] { "Did not expect duplicate bundle info for Name:ui and variant:" }, lErrors);
			// Playing: the dictionary is built once and does not see later edits.
			lDatabase.assetBundles[3].Name = "other";
			Assert.Same(lDatabase.assetBundles[3], lDatabase.FindBundleInfoNameVariant("levels", ""));
			Assert.Null(lDatabase.FindBundleInfoNameVariant("other", ""));
		}

		[Fact]
		public void L2_BundleInfoModulesAndLegacyDataMigrateWhenLoaded()
		{
			// Legacy JSON that gives modules only as type names in EnabledModules, which loading
			// is expected to turn into EnabledModuleInfo entries.
			AssetBundleInfo lInfo = JsonUtility.FromJson<AssetBundleInfo>("{\"Name\":\"ui\",\"Variant\":\"hd\",\"EnabledModules\":[\"System.String\",\"Mod.B\"]}");
			Assert.Equal("ui.hd", lInfo.FullName);
			// A Type is matched by its full name, so typeof(string) finds "System.String".
			Assert.True(lInfo.EnablesModule(typeof(string)));
			Assert.True(lInfo.EnablesModule("Mod.B"));
			Assert.False(lInfo.EnablesModule("Mod.C"));
			Assert.Equal("Mod.B", lInfo.FindEnabledModuleInfo("Mod.B").EditorTypeName);
			Assert.Null(lInfo.FindEnabledModuleInfo(typeof(int)));
			// The migration ran once: the next save holds only the new array.
			string lSaved = JsonUtility.ToJson(lInfo);
			// After migrating, the legacy array is emptied while its two entries live on in
			// EnabledModuleInfo.
			Assert.Contains("\"EnabledModules\":[]", lSaved);
			Assert.Equal(2, JsonUtility.FromJson<AssetBundleInfo>(lSaved).EnabledModuleInfo.Length);

			// Module data written with a TypeName key is still found by that name and keeps its
			// Data. With no variant, the full name is just the name.
			AssetBundleInfo lOldModule = JsonUtility.FromJson<AssetBundleInfo>("{\"Name\":\"maps\",\"EnabledModuleInfo\":[{\"TypeName\":\"Mod.A\",\"Data\":\"x\"}]}");
			Assert.Equal("maps", lOldModule.FullName);
			Assert.Equal("x", lOldModule.FindEnabledModuleInfo("Mod.A").Data);
			Assert.NotNull(lOldModule.PreBuild);
		}

		[Fact]
		public void L7_FuzzyManifestParsesSavesAndReadsBackTheSame()
		{
			// The dependency and hash lists spell the bundle "Level1" and "level1", and the
			// queries use other cases, so lookups must ignore case.
			string lJson = "{\"BundlesWithVariants\":[\"ui.hd\"],\"BundleDependencies\":[{\"BundleName\":\"Level1\",\"Dependencies\":[\"shared\",\"ui.hd\"]}],\"BundleHashes\":[{\"BundleName\":\"level1\",\"Hash\":\"0123456789abcdef0123456789abcdef\"}]}";
			FuzzyManifest lManifest = new FuzzyManifest(lJson);
			Assert.Equal(new[] { "shared", "ui.hd" }, lManifest.GetAllDependencies("LEVEL1"));
			// Unknown bundles give an empty list and a default Hash128 rather than an error.
			Assert.Empty(lManifest.GetAllDependencies("unknown"));
			Assert.Equal("0123456789abcdef0123456789abcdef", lManifest.GetAssetBundleHash("Level1").ToString());
			Assert.Equal(new Hash128(), lManifest.GetAssetBundleHash("unknown"));

			string lPath = Path.Combine(m_Folder, "manifest.json");
			lManifest.SaveFuzzyManifest(lPath);
			string lSaved = File.ReadAllText(lPath);
			// The saved JSON spans several lines, and reading it back gives the same variants,
			// dependencies and hash.
			Assert.Contains("\n", lSaved);
			FuzzyManifest lRead = new FuzzyManifest(lSaved);
			Assert.Equal(new[] { "ui.hd" }, lRead.BundlesWithVariants);
			Assert.Equal(new[] { "shared", "ui.hd" }, lRead.GetAllDependencies("level1"));
			Assert.Equal(lManifest.GetAssetBundleHash("level1"), lRead.GetAssetBundleHash("level1"));

			// A list missing from the JSON is an error, as the constructor states.
			Assert.ThrowsAny<Exception>(() => new FuzzyManifest("{\"BundlesWithVariants\":[]}"));
		}

		[Fact]
		public void A6_SavedDatabasesRebuildTheirDictionariesAndSaveArrays()
		{
			MeshDatabase lMeshes = new MeshDatabase();
			lMeshes.MeshGameObjects.Add("Props/Chair", new MeshGameObject { m_ResourcePath = "Props/Chair" });
			// The dictionaries go through JSON and come back keyed by resource path.
			MeshDatabase lMeshesRead = JsonUtility.FromJson<MeshDatabase>(JsonUtility.ToJson(lMeshes));
			Assert.Equal("Props/Chair", lMeshesRead.MeshGameObjects["Props/Chair"].m_ResourcePath);

			AnimationDatabase lAnims = new AnimationDatabase();
			lAnims.AnimPrefabs.Add("Props/Door", new AnimationPrefabEntry { m_ResourcePath = "Props/Door" });
			Assert.True(JsonUtility.FromJson<AnimationDatabase>(JsonUtility.ToJson(lAnims)).AnimPrefabs.ContainsKey("Props/Door"));

			// The index is read from its m_AssetList array into ResourceBundlePathMap, and written
			// back out with the same entries.
			BundleIndex lIndex = JsonUtility.FromJson<BundleIndex>("{\"m_AssetList\":[{\"m_ResourcePath\":\"a\",\"m_BundlePath\":\"assets/a.asset\"}]}");
			Assert.Equal("assets/a.asset", lIndex.ResourceBundlePathMap["a"].m_BundlePath);
			Assert.Contains("assets/a.asset", JsonUtility.ToJson(lIndex));
			// Two entries with the same resource path "a" are expected to fail with an
			// ArgumentException.
			Assert.ThrowsAny<ArgumentException>(() => JsonUtility.FromJson<BundleIndex>("{\"m_AssetList\":[{\"m_ResourcePath\":\"a\"},{\"m_ResourcePath\":\"a\"}]}"));

			ResourceFile lFile = new ResourceFile();
			lFile.SetFlags(ResourceFile.eFlags.IsGameObject | ResourceFile.eFlags.SeparatorExcluded);
			lFile.ClearFlags(ResourceFile.eFlags.SeparatorExcluded);
			// HasFlags is true when any given bit is set. After clearing SeparatorExcluded only
			// IsGameObject is left, yet the pair still matches. SeparatorExcluded alone does not
			// match, and a zero mask gives false.
			Assert.True(lFile.HasFlags(ResourceFile.eFlags.IsGameObject | ResourceFile.eFlags.SeparatorExcluded));
			Assert.False(lFile.HasFlags(ResourceFile.eFlags.SeparatorExcluded));
			Assert.False(lFile.HasFlags(0));
		}
	}
}
