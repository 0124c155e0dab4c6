/*
 * Lets a loaded prefab be patched from the loaded assets, reporting problems through lError.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule.Combiners
{
    interface ICombiner
    {
        void OnProjectPrefabLoaded(string lResourcePath, Object lPrefab, Dictionary<string, Object> lLoadedAssets, out string lError);
    }
}
