/*
 * Resolves an asset bundle name to its AssetBundleInfo using an AssetBundleDatabase taken from the
 * AssetBundleManager singleton. GetAssetBundleInfoFromName lowercases the name, treats the text
 * after the last dot as the variant, and passes name and variant to FindBundleInfoNameVariant on
 * that database.
 */
using System;
using BrivaRo.LorraNor;
using BrivaRo.LorraNorShared;

namespace BrivaRo.LorraNorShared
{
    // The interface Adapter is only used internally by LorraNor
    internal class AssetBundleInterface
    {
        public const string kProjectModulesFolder               = "Assets/BrivaRoEngine/LorraNor/Modules";        
        public const string kAssetBundleTemporaryDirectory      = "Assets/BrivaRoEngine/LorraNor/Generated/";

        /// <summary>
        /// Filled on the first read of AssetBundles. While the manager has no database it stays
        /// null, so the next read logs and tries again.
        /// </summary>
        private static AssetBundleDatabase      _assetBundles = null;
        public static AssetBundleDatabase       AssetBundles 
        {
            get
            {
                if (_assetBundles == null)
                {
                    if (SingletonMonoBehaviour<AssetBundleManager>.Instance.AssetDatabase == null)
                    {
                        UnityEngine.Debug.LogError("AssetDatabase is not assigned on AssetBundleManager object");
                    }               
                    _assetBundles = SingletonMonoBehaviour<AssetBundleManager>.Instance.AssetDatabase;
				    
                }
                return _assetBundles;
            }
        }
        
        public static AssetBundleInfo GetAssetBundleInfoFromName(string fullName)
        {
            // Lowercasing first means the database only ever receives lowercase names, so
            // "UI.Atlas" and "ui.atlas" are looked up alike.
            fullName = fullName.ToLower();
            
            string[] split = fullName.Split('.');
            
            if (split.Length == 1)
            {
                // A name without a dot is looked up with an empty variant.
                return AssetBundles.FindBundleInfoNameVariant(fullName, "");
            }
            else if (split.Length == 2)
            {
                return AssetBundles.FindBundleInfoNameVariant(split[0], split[1]);
            }
            else
            {
                // With three or more segments, all but the last are rejoined with dots, e.g.
                // "ui.atlas.hd" gives name "ui.atlas" and variant "hd".
                fullName = split[0];
                for (int i = 1; i < split.Length - 1;i++)
                    fullName += "." + split[i];

                return AssetBundles.FindBundleInfoNameVariant(fullName, split[split.Length-1]);
            }
        }        
        
		public static void SyncAssetBundleData()
		{
		}
    }
}
