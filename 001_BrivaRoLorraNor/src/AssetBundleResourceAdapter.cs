/*
 * Binds one asset bundle name and one async queue number to the IResourceAdapter interface. Every
 * load, bundle load and loaded check is forwarded to the AssetBundleManager singleton with those
 * two stored values.
 */
using BrivaRo.TalnoDex;
using UnityEngine;

namespace BrivaRo.LorraNor
{
	public class AssetBundleResourceAdapter : IResourceAdapter
	{
		private string m_BundleFullName;
		private int m_AsyncQueue;

		/// <summary>
		/// The queue defaults to -1 and is passed unchanged to the async loads. The synchronous
		/// Load does not use it.
		/// </summary>
		public AssetBundleResourceAdapter(string lBundleFullname, int lQueue = -1)
		{
			m_BundleFullName = lBundleFullname;
			m_AsyncQueue = lQueue;
		}

		public Object Load(string lResourcePath, System.Type lType)
		{
			return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAssetSync(m_BundleFullName, lResourcePath, lType);
		}

		public IResourceAdapterRequest LoadAsync(string lResourcePath, System.Type lType)
		{
			return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAssetAsync(m_BundleFullName, lResourcePath, lType, m_AsyncQueue, null);
		}

		public LoadAssetBundleOperation LoadBundle()
		{
			return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAssetBundle(m_BundleFullName, m_AsyncQueue, null);
		}

		public bool IsBundleLoaded()
		{
			// The dependency string is discarded; only whether the lookup returns non-null
			// matters.
			string lDependency;
			return SingletonMonoBehaviour<AssetBundleManager>.Instance.GetLoadedAssetBundle(m_BundleFullName, out lDependency) != null;
		}
	}
}
