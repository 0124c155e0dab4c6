/*
 * Maps resource paths to their paths inside an asset bundle. The map is kept as a serializable
 * array and rebuilt into ResourceBundlePathMap after deserialization, as when DatabasePlayerView
 * parses it from JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
    [Serializable]
    public class BundleIndex : ISerializationCallbackReceiver
    {
        [SerializeField]
        private AssetEntry[]                    m_AssetList = new AssetEntry[0];
        public Dictionary<string, AssetEntry>   ResourceBundlePathMap = new Dictionary<string, AssetEntry>();

        [Serializable]
        public class AssetEntry
        {
            public string m_ResourcePath;
            public string m_BundlePath;
        }
        
        public void OnAfterDeserialize()
        {
            ResourceBundlePathMap = new Dictionary<string, AssetEntry>(m_AssetList.Length);
            for (int e = 0; e < m_AssetList.Length; e++)
            {
                // Dictionary.Add throws if two entries share a resource path.
                ResourceBundlePathMap.Add(m_AssetList[e].m_ResourcePath,m_AssetList[e]);
            }
        }

        public void OnBeforeSerialize()
        {
            // Flattens the map back into the array; the keys are not stored, only each entry's own
            // m_ResourcePath.
            m_AssetList = ResourceBundlePathMap.Values.ToArray();
        }
    }
}
