/*
 * ScriptableObject asset that gathers the separator's state in one place: bundle name and index
 * path, resource file list, bundled asset names, and the mesh, animation, texture and misc
 * databases.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
	public class AssetSeparatorDatabase : ScriptableObject
	{
		public string m_DatabaseBundleName;
		public string m_BundleIndexPath;

		public List<ResourceFile> m_ResourceFiles = new List<ResourceFile>();

		public List<string> m_BundledAssetList = new List<string>();

		public MeshDatabase m_MeshDatabase;
		public AnimationDatabase m_AnimDatabase;
		public TextureDatabase m_TextureDatabase;
		public MiscFileDatabase m_MiscFileDatabase;
	}
}
