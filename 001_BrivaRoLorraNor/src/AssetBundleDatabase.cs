/*
 * Finds the build settings of an asset bundle by its full name, or by its name and variant.
 * Full-name lookups scan the serialized array. Name-and-variant lookups scan it in the editor, so
 * edits to the array show up at once. In play mode they use a two-level dictionary that is built
 * on the first lookup and never rebuilt, so later changes to assetBundles are not seen there. Null
 * and empty variants count as the same variant.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BrivaRo.LorraNor
{
  public class AssetBundleDatabase : ScriptableObject
  {
    public AssetBundleInfo[] assetBundles = new AssetBundleInfo[0];
    private Dictionary<string, Dictionary<string, AssetBundleInfo>> assetBundlesByNameAndVariant;

    /// <summary>
    /// Scans the array in order and returns the first entry whose FullName matches exactly, or null
    /// if none does. For example, an entry with Name "ui" and Variant "hd" matches "ui.hd".
    /// </summary>
    public AssetBundleInfo FindBundleInfoFullName(string fullName)
    {
      for (int i = 0; i < assetBundles.Length; i++)
      {
        if (assetBundles[i].FullName == fullName)
        {
          return assetBundles[i];
        }
      }
      return null;
    }

    private string SanitizeVariant(string variant)
    { //the dictionary doesnt reconstruct itself, so we have to make sure null arn't used as a key
      if (string.IsNullOrEmpty(variant))
      {
        return "";
      }
      return variant;
    }

    private void ConstructBundleDictionary()
    {
      // The outer key is the bundle Name and the inner key is the sanitized variant.
      assetBundlesByNameAndVariant = new Dictionary<string, Dictionary<string, AssetBundleInfo>>();
      for (int i = 0; i < assetBundles.Length; i++)
      {
        AssetBundleInfo info = assetBundles[i];
        Dictionary<string, AssetBundleInfo> varientDictionary;
        if (!assetBundlesByNameAndVariant.TryGetValue(info.Name, out varientDictionary))
        {
          varientDictionary = new Dictionary<string, AssetBundleInfo>();
          assetBundlesByNameAndVariant.Add(info.Name, varientDictionary);
        }
        string variant = SanitizeVariant(info.Variant);
        // When two entries share a name and variant, the first one is kept and the later one is
        // only logged.
        if (!varientDictionary.ContainsKey(variant))
        {
          varientDictionary.Add(variant, assetBundles[i]);
        }
        else
        {
          Debug.LogError("Did not expect duplicate bundle info for Name:" + info.Name + " and variant:" + variant);
        }
      }
    }

    public AssetBundleInfo FindBundleInfoNameVariant(string name, string variant)
    {
      // The dictionary is built and used only while playing. In the editor each call scans the
      // array instead.
      if (Application.isPlaying)
      {
        if (assetBundlesByNameAndVariant == null)
        {
          ConstructBundleDictionary();
        }
        variant = SanitizeVariant(variant);
        Dictionary<string, AssetBundleInfo> varients;
        AssetBundleInfo bundleInfo;
        if (assetBundlesByNameAndVariant.TryGetValue(name, out varients))
        {
          if (varients.TryGetValue(variant, out bundleInfo))
          {
            return bundleInfo;
          }
        }
        return null;
      }
      else
      {
        for (int i = 0; i < assetBundles.Length; i++)
        {
          if (assetBundles[i].Name == name)
          {
            // A null variant and an empty variant match each other. Any other variant must match
            // exactly.
            if ((string.IsNullOrEmpty(assetBundles[i].Variant) && string.IsNullOrEmpty(variant))
            || assetBundles[i].Variant == variant)
            {
              return assetBundles[i];
            }
          }
        }
        return null;
      }
    }
  }
}
