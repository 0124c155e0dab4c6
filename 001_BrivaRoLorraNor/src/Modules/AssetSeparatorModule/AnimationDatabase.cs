/*
 * Declares the serializable records the asset separator keeps about resource files, assets,
 * textures, miscellaneous files and animations. AnimationDatabase stores clips in a list and
 * prefabs keyed by resource path. Unity does not serialize dictionaries, so the dictionary's
 * values are copied into a private array before serialization and the dictionary is rebuilt from
 * that array afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
	[System.Serializable]
	public class ResourceFile
	{
		[System.Flags]
		public enum eFlags
		{
			IsGameObject = 1 << 0, // When this file is a prefab
			SeparatorExcluded = 1 << 1, // When we dont want to use anything in this file, include this file in build but do not try to load any resources from this file
		}

		public string m_ResourcePath;
		public eFlags m_Flags = 0;

		public bool HasFlags(eFlags lTargetFlags)
		{
			// Returns true when any requested bit is set, not all of them. For example, with
			// m_Flags = IsGameObject, HasFlags(IsGameObject | SeparatorExcluded) gives 1 & 3 = 1,
			// so true.
			return (m_Flags & lTargetFlags) != 0;
		}

		public void SetFlags(eFlags lTargetFlags)
		{
			m_Flags |= lTargetFlags;
		}

		public void ClearFlags(eFlags lTargetFlags)
		{
			// Clears only the given bits and keeps the rest; clearing a bit that is not set
			// changes nothing.
			m_Flags = m_Flags & ~lTargetFlags;
		}
	}

	[System.Serializable]
	public class AssetFile
	{
		public string m_AssetPath; // The full path to the asset
		public string m_Guid; // The unique identifier to the asset
	}

	[System.Serializable]
	public class MiscFileDatabase
	{
		public List<MiscFileEntry> m_Files = new List<MiscFileEntry>();
	}

	[System.Serializable]
	public class MiscFileEntry
	{
		public string m_Name;
		public AssetFile m_OriginalFile;
		public string m_ReplacementResourcePath;
		public MiscFileType m_FileType;
	}

	[System.Serializable]
	public class TextureDatabase
	{
		public List<TextureEntry> m_Textures = new List<TextureEntry>();
	}

	[System.Serializable]
	public class TextureEntry
	{
		public string m_Name;
		public bool m_IsInResourcesFolder;
		public AssetFile m_OriginalTexture;
		public string m_ReplacementResourcePath;
	}

	[System.Serializable]
	public class AnimationDatabase : ISerializationCallbackReceiver
	{
		public List<AnimationClipEntry> m_AnimEntries = new List<AnimationClipEntry>();

		[SerializeField]
		private AnimationPrefabEntry[] m_AnimGameObjectList;

		public Dictionary<string, AnimationPrefabEntry> AnimPrefabs { get; private set; }

		public AnimationDatabase()
		{
			AnimPrefabs = new Dictionary<string, AnimationPrefabEntry>();
		}

		public void OnAfterDeserialize()
		{
			// Starts from an empty dictionary, so only the deserialized array's entries remain.
			// Add throws on a repeated m_ResourcePath, so each prefab path must be unique.
			AnimPrefabs = new Dictionary<string, AnimationPrefabEntry>();
			// A null array leaves the dictionary empty.
			if (m_AnimGameObjectList != null)
				for (var i = 0; i < m_AnimGameObjectList.Length; ++i)
					AnimPrefabs.Add(m_AnimGameObjectList[i].m_ResourcePath, m_AnimGameObjectList[i]);
		}

		public void OnBeforeSerialize()
		{
			// The array is the only serialized copy of the prefabs, and its order follows the
			// dictionary's enumeration.
			m_AnimGameObjectList = AnimPrefabs.Values.ToArray();
		}
	}

	[System.Serializable]
	public class AnimationPrefabEntry
	{
		public string m_ResourcePath;
		public AssetFile m_ProjectFile;
		public List<AnimationComponentEntry> m_Components = new List<AnimationComponentEntry>();
	}

	[System.Serializable]
	public class AnimationComponentEntry
	{
		public string m_ComponentPath;
		public int m_RootAnimClipIndex; // Index of an animation clip inside 'm_AnimEntries'.
		public List<int> m_AnimClipIndices = new List<int>();
	}

	[System.Serializable]
	public class AnimationClipEntry
	{
		public string m_ClipName;
		public AssetFile m_OriginalAnimFile;
		public bool m_IsOriginalFBX = false;
		public string m_AnimationComponentPath;
		public string m_ReplacementClipPath;
	}
}
