/*
 * Holds the serialized per-bundle settings: name, variant, local flag, asset version, pre- and
 * post-build events, and the list of enabled modules with their data. Modules are looked up by
 * type-name string, and a Type argument is first turned into that string. After deserialization,
 * an old plain string list of modules is moved into ModuleInfo entries. AssetBundleLoadedArgs is
 * the value that load operations pass to their completion callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.Serialization;
using BrivaRo.TalnoDex;

namespace BrivaRo.LorraNor
{
  /// <summary>
  /// Passed to an operation's completion callback. loadedBundle is null when the bundle name was
  /// null or the bundle or a dependency failed to load.
  /// </summary>
  public class AssetBundleLoadedArgs
  {
    public LoadedAssetBundle loadedBundle;
    public AssetBundleLoadOperation operation;
    public string bundleName;

    public AssetBundleLoadedArgs( LoadedAssetBundle bundle,
                                  AssetBundleLoadOperation operation,
                                  string bundleName )
    {
      this.loadedBundle = bundle;
      this.operation = operation;
      this.bundleName = bundleName;
    }
  }

  /// <summary>
  /// A non-generic Serializable subclass, so that fields of this event type can be serialized and
  /// edited in the inspector.
  /// </summary>
  [Serializable]
  public class AssetBundleEvent : UnityEvent<AssetBundleInfo>
  {
    //Just a asset bundle build event that invokes with the asset bundle info for its convenience
  }

  [Serializable]
  public class ModuleInfo
  {
    /// <summary>
    /// Data saved under the field name "TypeName" still loads into EditorTypeName.
    /// </summary>
    [FormerlySerializedAs("TypeName")]
    public string EditorTypeName;
    public string Data;
  }

  [Serializable]
  public class AssetBundleInfo : ISerializationCallbackReceiver
  {
    public string Name;

    public string Variant;

    public bool IsLocal;

    public int AssetVersion;

    public AssetBundleEvent PreBuild;

    public AssetBundleEvent PostBuild;

    public ModuleInfo[] EnabledModuleInfo;
    [Obsolete("Use Enabled module array instead.")]
    [SerializeField, HideInInspector] string[] EnabledModules;
    [HideInInspector] public string[] BundlePaths = new string[0];
    [HideInInspector] public string[] AssetPaths = new string[0];

    [HideInInspector] public bool consistent; 
    [NonSerialized] [HideInInspector]public bool addedInEditorWindow = false;

    /// <summary>
    /// Type.ToString() gives the namespace-qualified type name, so EditorTypeName entries must be
    /// stored in that form to match.
    /// </summary>
    public ModuleInfo FindEnabledModuleInfo(Type moduleType)
    {
      return FindEnabledModuleInfo(moduleType.ToString());
    }

    public ModuleInfo FindEnabledModuleInfo(string moduleType)
    {
      // Returns the first entry with an exactly matching type name, or null if there is none.
      for (int i = 0; i < EnabledModuleInfo.Length; i++)
      {
        if (EnabledModuleInfo[i].EditorTypeName == moduleType)
        {
          return EnabledModuleInfo[i];
        }
      }
      return null;
    }

    public bool EnablesModule(Type moduleType)
    {
      return EnablesModule(moduleType.ToString());
    }

    /// <summary>
    /// Same match as FindEnabledModuleInfo, but only reports whether an entry exists.
    /// </summary>
    public bool EnablesModule(string type)
    {
      for (int i = 0; i < EnabledModuleInfo.Length; i++)
      {
        if (EnabledModuleInfo[i].EditorTypeName == type)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Name "ui" with Variant "hd" gives "ui.hd". A null or empty variant gives just "ui". This is
    /// the form the database's full-name lookup compares against.
    /// </summary>
    public string FullName
    {
      get
      {
        if (!string.IsNullOrEmpty(Variant))
        {
          return string.Format("{0}.{1}", Name, Variant);
        }
        return Name;
      }
    }

    /// <summary>
    /// If the obsolete string array holds any entries, it replaces EnabledModuleInfo with one
    /// ModuleInfo per string, leaving Data unset. It then clears the array so the next save writes
    /// only the new form.
    /// </summary>
    public void OnAfterDeserialize()
    {
      if (EnabledModules != null && EnabledModules.Length > 0)
      {
        EnabledModuleInfo = new ModuleInfo[EnabledModules.Length];
        for (int i = 0; i < EnabledModules.Length; i++)
        {
          EnabledModuleInfo[i] = new ModuleInfo() { EditorTypeName = EnabledModules[i] };
        }
        EnabledModules = null;
      }
    }

    /// <summary>
    /// Nothing is converted back before saving, so the migration only runs one way.
    /// </summary>
    public void OnBeforeSerialize()
    {
    }
  }
}
