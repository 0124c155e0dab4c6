/*
 * Declares the serializable mesh records. MeshDatabase keeps mesh entries in a list and mesh game
 * objects keyed by resource path. Because Unity serializes arrays but not dictionaries, it mirrors
 * that dictionary into a private array before serialization and rebuilds it afterwards. Each
 * MeshGameObject lists its MeshFilter and skinned mesh components separately.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
	[System.Serializable]
	public class MeshDatabase : ISerializationCallbackReceiver
	{
		public List<MeshEntry> m_MeshEntries = new List<MeshEntry>();

		[SerializeField]
		private MeshGameObject[] m_MeshGameObjectsList;

		public Dictionary<string, MeshGameObject> MeshGameObjects { get; private set; }

		public MeshDatabase()
		{
			MeshGameObjects = new Dictionary<string, MeshGameObject>();
		}

		public void OnAfterDeserialize()
		{
			// The dictionary is rebuilt from scratch. Add throws if two entries share an
			// m_ResourcePath, and a null array leaves the dictionary empty.
			MeshGameObjects = new Dictionary<string, MeshGameObject>();
			if (m_MeshGameObjectsList != null)
				for (var i = 0; i < m_MeshGameObjectsList.Length; ++i)
					MeshGameObjects.Add(m_MeshGameObjectsList[i].m_ResourcePath, m_MeshGameObjectsList[i]);
		}

		public void OnBeforeSerialize()
		{
			m_MeshGameObjectsList = MeshGameObjects.Values.ToArray();
		}
	}

	[System.Serializable]
	public class MeshEntry
	{
		public string m_ReplacementMeshPath;
		public string m_OriginalMeshComponentPath;
		public AssetFile m_OriginalFbx;
		public string m_MeshLayerName;
	}

	[System.Serializable]
	public class MeshGameObject
	{
		public string m_ResourcePath;
		public AssetFile m_ProjectFile;
		public List<MeshComponent> m_MeshFilterComponents = new List<MeshComponent>();
		public List<MeshComponent> m_SkinnedMeshComponents = new List<MeshComponent>();
	}

	[System.Serializable]
	public class MeshComponent
	{
		public int m_MeshEntryIndex;
		public string m_ComponentPath;
	}
}
