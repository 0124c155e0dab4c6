/*
 * Defines the record kept for a loaded bundle, pairing the AssetBundle with its AssetBundleInfo
 * and a reference count. The other types are plain settable-property classes that model manifest
 * contents such as version, CRC, hashes, class types, assets and dependencies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrivaRo.LorraNor
{
	public class LoadedAssetBundle
	{
		public AssetBundle m_AssetBundle;
		public AssetBundleInfo m_DatabaseInfo;
		public int m_ReferencedCount;

		public LoadedAssetBundle(AssetBundle assetBundle, AssetBundleInfo databaseInfo)
		{
			m_AssetBundle = assetBundle;
			m_DatabaseInfo = databaseInfo;

			// The creator counts as the first holder, so a new entry starts at one reference.
			m_ReferencedCount = 1;
		}
		
		public void Unload(bool unloadAllLoadedObjects)
		{
			// A null bundle makes Unload do nothing; otherwise unloadAllLoadedObjects is passed
			// straight to AssetBundle.Unload.
			if (m_AssetBundle != null)
			{
				m_AssetBundle.Unload(unloadAllLoadedObjects);
			}
		}
	}

	public class AssetBundleManifestObject
	{
		public Dictionary<string, AssetBundleInfoObject> AssetBundleInfos { get; set; }
	}

	public class AssetBundleInfoObject
	{
		public string Name { get; set; }
		public Dictionary<string, string> Dependencies { get; set; }
	}

	public class MainManifest
	{
		public int ManifestFileVersion { get; set; }
		public string CRC { get; set; }
		public AssetBundleManifestObject AssetBundleManifest { get; set; }
	}

	public class HashObject
	{
		public int serializedVersion { get; set; }
		public string Hash { get; set; }
	}

	public class Hashes
	{
		public HashObject AssetFileHash { get; set; }
		public HashObject TypeTreeHash { get; set; }
	}

	public class ClassType
	{
		public int Class { get; set; }
		public object Script { get; set; }
	}

	public class BundleManifest
	{
		public int ManifestFileVersion { get; set; }
		public string CRC { get; set; }
		public AssetBundleManifestObject AssetBundleManifest { get; set; }
		public Hashes Hashes { get; set; }
		public int HashAppended { get; set; }
		public ClassType[] ClassTypes { get; set; }
		public string[] Assets { get; set; }
		public string[] Dependencies { get; set; }
	}
}
