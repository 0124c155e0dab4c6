/*
 * Holds a bundle manifest as three flat arrays: names of bundles with variants, per-bundle
 * dependency lists, and per-bundle hash strings. The JSON constructor fills them from a MiniJSON
 * dictionary, and SaveFuzzyManifest writes them out as formatted JSON. Both lookups scan the
 * arrays linearly by bundle name. Every array starts empty, so lookups on a default or reset
 * instance find nothing.
 */
using BrivaRo.MiniJSON;
using BrivaRo.Utils;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BrivaRo.LorraNor
{
	public class FuzzyManifest
	{
		public class BundleDependency
		{
			public string BundleName;
			public string[] Dependencies;
		}

		public class BundleHash
		{
			public string BundleName;
			public string Hash;
		}

		public string[] BundlesWithVariants = new string[0];
		public BundleDependency[] BundleDependencies = new BundleDependency[0];
		public BundleHash[] BundleHashes = new BundleHash[0];
		
		public FuzzyManifest()
		{

		}

		public FuzzyManifest(string json)
		{
			Dictionary<string, object> lRetVal = (Dictionary<string, object>)Json.Deserialize(json);

			// MiniJSON yields lists of object, so each list becomes an array and is converted
			// element by element into the typed array.
			BundlesWithVariants = ArrayUtils.ConvertArray<string>(lRetVal.GetValueOrDefault<List<object>>("BundlesWithVariants", null).ToArray());

			// Bundle Dependency
			var lDependencies = ArrayUtils.ConvertArray<Dictionary<string, object>>(lRetVal.GetValueOrDefault<List<object>>("BundleDependencies", null).ToArray());
			BundleDependencies = new BundleDependency[lDependencies.Length];
			for (var i = 0; i < lDependencies.Length; i++)
			{
				var lDic = lDependencies[i];

				var lBundleDependency = new BundleDependency
				{
					BundleName = lDic["BundleName"] as string,
					Dependencies = ArrayUtils.ConvertArray<string>(lDic.GetValueOrDefault<List<object>>("Dependencies", null).ToArray())
				};

				BundleDependencies[i] = lBundleDependency;
			}

			// Bundle Hash
			var lHashes = ArrayUtils.ConvertArray<Dictionary<string, object>>(lRetVal.GetValueOrDefault<List<object>>("BundleHashes", null).ToArray());
			BundleHashes = new BundleHash[lHashes.Length];
			for (var i = 0; i < lHashes.Length; i++)
			{
				var lDic = lHashes[i];

				var lBundleHash = new BundleHash
				{
					BundleName = lDic["BundleName"] as string,
					Hash = lDic["Hash"] as string
				};

				BundleHashes[i] = lBundleHash;
			}
		}

		/// <summary>
		/// Restores the same empty arrays the parameterless constructor leaves, not nulls, so the
		/// lookups stay usable.
		/// </summary>
		public void Reset()
		{
			BundlesWithVariants = new string[0];
			BundleDependencies = new BundleDependency[0];
			BundleHashes = new BundleHash[0];
		}

		public void SaveFuzzyManifest(string outputPath)
		{
			var lRetVal = JSONPresentationFormatter.Format(Json.Serialize(this.ToDictionary()));

			File.WriteAllText(outputPath, lRetVal);
		}

		public string[] GetAllDependencies(string assetBundleName)
		{
			for (var i = 0; i < BundleDependencies.Length; i++)
			{
				// Names match ordinally and ignore case, and the first match wins; for example,
				// "UI/Main" finds an entry stored as "ui/main".
				if (BundleDependencies[i].BundleName.Equals(assetBundleName, System.StringComparison.OrdinalIgnoreCase))
				{
					return BundleDependencies[i].Dependencies;
				}
			}

			// An unknown bundle gives an empty array rather than null.
			return new string[0];
		}

		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			for (var i = 0; i < BundleHashes.Length; i++)
			{
				if (BundleHashes[i].BundleName.Equals(assetBundleName, System.StringComparison.OrdinalIgnoreCase))
				{
					return Hash128.Parse(BundleHashes[i].Hash);
				}
			}

			// An unknown bundle gives the default Hash128 value rather than an error.
			return new Hash128();
		}
	}
}
