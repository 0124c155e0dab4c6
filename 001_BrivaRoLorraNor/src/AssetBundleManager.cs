/*
 * Loads asset bundles and their dependencies from disk and runs asynchronous operations that wait
 * on them to load a bundle, an asset or a scene. A caller gets an operation from the manager,
 * which requests the bundle files through reference-counted entries. Each frame, the manager's
 * Update first finishes file reads that are done, then steps every running operation and calls its
 * OnComplete once IsDone is true. Each operation polls GetLoadedAssetBundle until the bundle and
 * all its dependencies are ready or an error is recorded, and only then starts its own Unity
 * request. Operations also work as coroutine enumerators, because MoveNext stays true until they
 * are done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.IO;
using BrivaRo.LorraNorShared;
using BrivaRo.TalnoDex;

namespace BrivaRo.LorraNor
{
  /// <summary>
  /// The manager calls Update and then IsDone on this each frame, and calls OnComplete once. A
  /// coroutine can yield on it directly; Current is always null and Reset does nothing.
  /// </summary>
  public abstract class AssetBundleLoadOperation : IEnumerator, IResourceAsyncOperation
  {
    /// <summary>
    /// Stored as the caller gave it; the manager lowercases it on every lookup. In the bundle and
    /// asset operations, a null name makes the operation finish at once with a null bundle.
    /// </summary>
    public string m_AssetBundleName;
    protected Action<AssetBundleLoadedArgs> _onComplete;

    public abstract bool Update();

    public object Current
    {
      get
      {
        return null;
      }
    }

    public bool MoveNext()
    {
      return !IsDone();
    }

    public void Reset()
    {
    }

    public abstract bool IsDone();

    public abstract void OnComplete();

    public abstract float Progress();
    public abstract bool AllowSceneActivation { get; set; }
    public abstract int Priority { get; set; }
  }

  public abstract class LoadAssetBundleOperation : AssetBundleLoadOperation
  {
    public abstract LoadedAssetBundle GetLoadedAssetBundle();
  }

  /// <summary>
  /// Completes once the bundle and every dependency are loaded. It starts no load of its own.
  /// </summary>
  public class LoadAssetBundleOperationFull : LoadAssetBundleOperation
  {
    protected string m_DownloadingError;
    protected LoadedAssetBundle m_Bundle = null;

    public LoadAssetBundleOperationFull(string bundleName, Action<AssetBundleLoadedArgs> onComplete)
    {
      m_AssetBundleName = bundleName;
      _onComplete = onComplete;
      m_Bundle = null;
    }

    /// <summary>
    /// Refreshes m_Bundle and m_DownloadingError from the manager. It returns true only while still
    /// waiting, that is, with no bundle and no error yet.
    /// </summary>
    public override bool Update()
    {
      if (m_AssetBundleName == null)
      {
        return false;
      }
      m_Bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
      if (m_Bundle != null)
      {
        return false;
      }

      if (m_DownloadingError != null)
      {
        return false;
      }
      return true;
    }

    public override bool IsDone()
    {
      if (m_DownloadingError != null)
      {
        Debug.LogError(m_DownloadingError);
        return true;
      }
      return (m_AssetBundleName == null || m_Bundle != null);// "OR" asset bundle null and it done
    }

    public override void OnComplete()
    {
      if (m_AssetBundleName == null)
      {
        if (_onComplete != null)
        {
          try
          {
            _onComplete.Invoke(new AssetBundleLoadedArgs(null, this, m_AssetBundleName));
          }
          catch (Exception e)
          {
            Debug.LogError(string.Format("An exception was caught when calling _onComplete for bundle: {0} Exception:\n{1}", m_AssetBundleName, e.ToString()));
          }
        }
        return;
      }

      // Looks the bundle up again, so the callback sees the current bundle, which is null if
      // loading failed.
      var bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);

      if (_onComplete != null)
      {
        // Callback exceptions are caught and logged. If one escaped, it would leave the manager's
        // Update before the next queued operation starts and before the remaining operations are
        // stepped.
        try
        {
          _onComplete.Invoke(new AssetBundleLoadedArgs(bundle, this, m_AssetBundleName));
        }
        catch (Exception e)
        {
          Debug.LogError(string.Format("An exception was caught when calling _onComplete for bundle: {0} Exception:\n{1}", m_AssetBundleName, e.ToString()));
        }
      }

    }

    /// <summary>
    /// Reports only 0 or 1, because the file reads have no progress tracked here.
    /// </summary>
    public override float Progress()
    {
      if ((m_DownloadingError == null) && IsDone())
      {
        return 1;
      }
      else
      {
        return 0;
      }
    }

    public override LoadedAssetBundle GetLoadedAssetBundle()
    {
      return m_Bundle;
    }

    public override bool AllowSceneActivation
    {
      get;
      set;
    }

    public override int Priority
    {
      get;
      set;
    }
  }

  /// <summary>
  /// Waits for the bundle and its dependencies, then loads the scene by name through SceneManager,
  /// either additively or replacing the open scenes.
  /// </summary>
  public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
  {
    protected string m_LevelName;
    protected bool m_IsAdditive;
    protected string m_DownloadingError;
    protected AsyncOperation m_Request;
    protected int m_Priority;
    /// <summary>
    /// Defaults to true, so Unity activates the scene as soon as it loads unless the caller sets
    /// this to false first.
    /// </summary>
    protected bool m_AllowSceneActivation = true;

    public AssetBundleLoadLevelOperation(string assetbundleName, string levelName, bool isAdditive)
    {
      m_AssetBundleName = assetbundleName;
      m_LevelName = levelName;
      m_IsAdditive = isAdditive;
    }

    /// <summary>
    /// Starts the scene load once, on the first frame the bundle is fully loaded, and returns false
    /// after that. Before that it returns true, even when an error has been recorded; IsDone is
    /// what reports the error.
    /// </summary>
    public override bool Update()
    {
      if (m_Request != null)
      {
        return false;
      }

      LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
      if (bundle != null)
      {
        if (m_IsAdditive)
        {
          m_Request = SceneManager.LoadSceneAsync(m_LevelName, LoadSceneMode.Additive);
        }
        else
        {
          m_Request = SceneManager.LoadSceneAsync(m_LevelName, LoadSceneMode.Single);
        }
        // Applies values that were set before the request existed. Later changes go through the
        // property setters.
        m_Request.allowSceneActivation = m_AllowSceneActivation;
        m_Request.priority = m_Priority;
        return false;
      }
      else
      {
        return true;
      }
    }

    public override bool IsDone()
    {
      // Return if meeting downloading error.
      // m_DownloadingError might come from the dependency downloading.
      if (m_Request == null && m_DownloadingError != null)
      {
        Debug.LogError(m_DownloadingError);
        return true;
      }
      // When activation is held back, Unity keeps isDone false, so the operation does not complete
      // until AllowSceneActivation becomes true.
      return m_Request != null && m_Request.isDone;
    }

    /// <summary>
    /// The constructor takes no callback, so _onComplete stays null here unless a subclass sets it.
    /// In that case this only refreshes the error.
    /// </summary>
    public override void OnComplete()
    {
      var bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);

      if (_onComplete != null)
      {
        try
        {
          _onComplete.Invoke(new AssetBundleLoadedArgs(bundle, this, m_AssetBundleName));
        }
        catch (Exception e)
        {
          Debug.LogError(string.Format("An exception was caught when calling _onComplete for bundle: {0} Exception:\n{1}", m_AssetBundleName, e.ToString()));
        }
      }
    }

    /// <summary>
    /// Unity's request progress once the scene load has started, and 0 before that or after an
    /// error.
    /// </summary>
    public override float Progress()
    {
      if (m_Request != null && m_DownloadingError == null)
      {
        return m_Request.progress;
      }
      else
      {
        return 0;
      }
    }
    /// <summary>
    /// Stores the value and forwards it to the request if the load has already started.
    /// </summary>
    public override bool AllowSceneActivation
    {
      get
      {
        return m_AllowSceneActivation;
      }
      set
      {
        m_AllowSceneActivation = value;
        if (m_Request != null)
        {
          m_Request.allowSceneActivation = value;
        }
      }
    }

    public override int Priority
    {
      get
      {
        return m_Priority;
      }
      set
      {
        m_Priority = value;
        if (m_Request != null)
        {
          m_Request.priority = value;
        }
      }
    }
  }

  /// <summary>
  /// GetAsset&lt;T&gt; casts with "as", so it returns null both before loading finishes and when
  /// the asset is not a T.
  /// </summary>
  public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation, IResourceAdapterRequest
  {
    public abstract UnityEngine.Object Asset { get; }
    public T GetAsset<T>() where T : UnityEngine.Object
    {
      return Asset as T;
    }
  }

  /// <summary>
  /// Waits for the bundle and its dependencies, then loads one asset by name and type from it
  /// asynchronously.
  /// </summary>
  public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
  {
    protected string m_AssetName;
    protected string m_DownloadingError;
    protected Type m_Type;
    protected AssetBundleRequest m_Request = null;
    protected int m_Priority;
    public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, Type type, Action<AssetBundleLoadedArgs> onComplete)
    {
      m_AssetBundleName = bundleName;
      m_AssetName = assetName;
      m_Type = type;
      _onComplete = onComplete;
    }

    /// <summary>
    /// Null until Unity's request has finished.
    /// </summary>
    public override UnityEngine.Object Asset
    {
      get
      {
        if ((m_Request != null) && m_Request.isDone)
        {
          return m_Request.asset;
        }
        return null;
      }
    }

    /// <summary>
    /// Starts LoadAssetAsync once, when the bundle is fully loaded. It returns true only while
    /// still waiting with no error.
    /// </summary>
    public override bool Update()
    {
      if (m_Request != null || m_AssetBundleName == null)
      {
        return false;
      }

      LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
      if (bundle != null)
      {
        m_Request = bundle.m_AssetBundle.LoadAssetAsync(m_AssetName, m_Type);
        // The priority set before this point takes effect here. Later changes are forwarded by the
        // Priority setter.
        m_Request.priority = m_Priority;
        return false;
      }
      else
      {
        if (m_DownloadingError != null)
        {
          return false;
        }
        return true;
      }
    }

    public override bool IsDone()
    {
      // Return if meeting downloading error.
      // m_DownloadingError might come from the dependency downloading.
      if (m_Request == null && m_DownloadingError != null)
      {
        Debug.LogError(m_DownloadingError);
        return true;
      }
      // A null bundle name counts as done immediately.
      return (m_AssetBundleName == null || (m_Request != null && m_Request.isDone));
    }

    public override void OnComplete()
    {
      if (m_AssetBundleName == null)
      {
        if (_onComplete != null)
        {
          try
          {
            _onComplete.Invoke(new AssetBundleLoadedArgs(null, this, m_AssetBundleName));
          }
          catch (Exception e)
          {
            Debug.LogError(string.Format("An exception was caught when calling _onComplete for bundle: {0} Exception:\n{1}", m_AssetBundleName, e.ToString()));
          }
        }
        return;
      }

      var bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);

      if (_onComplete != null)
      {
        try
        {
          _onComplete.Invoke(new AssetBundleLoadedArgs(bundle, this, m_AssetBundleName));
        }
        catch (Exception e)
        {
          Debug.LogError(string.Format("An exception was caught when calling _onComplete for bundle: {0} Exception:\n{1}", m_AssetBundleName, e.ToString()));
        }
      }
    }

    /// <summary>
    /// Unity's request progress once the asset load has started, and 0 before that or after an
    /// error.
    /// </summary>
    public override float Progress()
    {
      if (m_Request != null && m_DownloadingError == null)
      {
        return m_Request.progress;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Only stored, because loading an asset has no scene to activate.
    /// </summary>
    public override bool AllowSceneActivation
    {
      get;
      set;
    }

    public override int Priority
    {
      get
      {
        return m_Priority;
      }
      set
      {
        m_Priority = value;
        if (m_Request != null)
        {
          m_Request.priority = m_Priority;
        }
      }
    }

  }

  public abstract class AssetBundleLoadAssetsOperation : AssetBundleLoadOperation
  {
    public abstract T[] GetAssets<T>() where T : UnityEngine.Object;
  }

  /// <summary>
  /// Loads bundles by full name ("name.variant", lower case) from BundleFolder, each bundle's
  /// dependencies first as the FuzzyManifest in that folder lists them, and steps the operations it
  /// starts. Operations that share a queue >= 0 run one after another; queue -1 runs at once.
  /// </summary>
  public class AssetBundleManager : SingletonMonoBehaviour<AssetBundleManager>
  {
    /// <summary>
    /// The file read from BundleFolder to learn each bundle's dependencies.
    /// </summary>
    public const string kFuzzyManifestName = "FuzzyManifest.json";

    public AssetBundleDatabase AssetDatabase;
    /// <summary>
    /// The folder holding the bundle files and the FuzzyManifest.
    /// </summary>
    public string BundleFolder;

    /// <summary>
    /// Loaded on first use and then cached, so changing BundleFolder later does not reread it.
    /// </summary>
    private FuzzyManifest m_Manifest;
    /// <summary>
    /// Keyed by the lowercased full bundle name, which is also the bundle's file name in
    /// BundleFolder.
    /// </summary>
    private Dictionary<string, LoadedAssetBundle> m_LoadedBundles = new Dictionary<string, LoadedAssetBundle>();
    /// <summary>
    /// Async file reads in flight. FinishLoad removes each one whether it succeeds or fails.
    /// </summary>
    private Dictionary<string, AssetBundleCreateRequest> m_LoadingRequests = new Dictionary<string, AssetBundleCreateRequest>();
    /// <summary>
    /// References requested while a read is in flight. FinishLoad moves the count into the loaded
    /// bundle's m_ReferencedCount.
    /// </summary>
    private Dictionary<string, int> m_PendingReferences = new Dictionary<string, int>();
    /// <summary>
    /// A failure stays recorded until the next fresh load of that name clears it, so operations
    /// polling in the meantime see the error.
    /// </summary>
    private Dictionary<string, string> m_LoadingErrors = new Dictionary<string, string>();
    private List<AssetBundleLoadOperation> m_InProgressOperations = new List<AssetBundleLoadOperation>();
    /// <summary>
    /// One FIFO per queue number. The head is the running operation; the others wait with the
    /// action that starts their loads.
    /// </summary>
    private Dictionary<int, Queue<KeyValuePair<AssetBundleLoadOperation, Action>>> m_Queues = new Dictionary<int, Queue<KeyValuePair<AssetBundleLoadOperation, Action>>>();

    private FuzzyManifest Manifest
    {
      get
      {
        if (m_Manifest == null)
        {
          string lPath = Path.Combine(BundleFolder, kFuzzyManifestName);
          // Without the file, an empty manifest is used.
          m_Manifest = File.Exists(lPath) ? new FuzzyManifest(File.ReadAllText(lPath)) : new FuzzyManifest();
        }
        return m_Manifest;
      }
    }

    /// <summary>
    /// The bundle once it and all its dependencies are loaded; null while loading, or null with an
    /// error naming the bundle when it or a dependency failed.
    /// </summary>
    public LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
    {
      // Lookups are case-insensitive because every key is lowercased.
      string lName = assetBundleName.ToLower();
      LoadedAssetBundle lBundle = GetBundleEntry(lName, out error);
      if (lBundle == null)
      {
        return null;
      }
      // If "ui" depends on "shared", this returns null until both are loaded, even though "ui"
      // alone may already be ready.
      foreach (string lDependency in Manifest.GetAllDependencies(lName))
      {
        if (GetBundleEntry(lDependency.ToLower(), out error) == null)
        {
          // A null error means the dependency is still loading, so callers keep waiting; only a
          // real failure is wrapped with both names.
          if (error != null)
          {
            error = string.Format("Failed to load dependency {0} of asset bundle {1}: {2}", lDependency, lName, error);
          }
          return null;
        }
      }
      return lBundle;
    }

    /// <summary>
    /// The bundle's own entry, without its dependencies; null once its bundle is unloaded.
    /// </summary>
    private LoadedAssetBundle GetBundleEntry(string lName, out string error)
    {
      LoadedAssetBundle lBundle;
      // The error is checked first, so a failed bundle reports its error. An entry whose
      // AssetBundle is null counts as not loaded.
      if (m_LoadingErrors.TryGetValue(lName, out error) || !m_LoadedBundles.TryGetValue(lName, out lBundle) || lBundle.m_AssetBundle == null)
      {
        return null;
      }
      return lBundle;
    }

    public LoadAssetBundleOperation LoadAssetBundle(string assetBundleName, int queue, Action<AssetBundleLoadedArgs> onComplete)
    {
      LoadAssetBundleOperationFull lOperation = new LoadAssetBundleOperationFull(assetBundleName, onComplete);
      StartOperation(lOperation, queue, () => LoadAssetBundleInternal(assetBundleName, false));
      return lOperation;
    }

    public AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type, int queue, Action<AssetBundleLoadedArgs> onComplete)
    {
      AssetBundleLoadAssetOperationFull lOperation = new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type, onComplete);
      StartOperation(lOperation, queue, () => LoadAssetBundleInternal(assetBundleName, false));
      return lOperation;
    }

    public AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
    {
      AssetBundleLoadLevelOperation lOperation = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive);
      // Scene loads always use queue -1, so they start at once and are never queued.
      StartOperation(lOperation, -1, () => LoadAssetBundleInternal(assetBundleName, false));
      return lOperation;
    }

    /// <summary>
    /// Loads the bundle and its dependencies at once when needed; null with an error logged when
    /// the bundle or the asset can't be had.
    /// </summary>
    public UnityEngine.Object LoadAssetSync(string assetBundleName, string assetName, Type type)
    {
      // Each call adds a reference to the bundle and to each of its dependencies, and finishes any
      // of their async reads still in flight.
      LoadAssetBundleInternal(assetBundleName, true);
      string lError;
      LoadedAssetBundle lBundle = GetLoadedAssetBundle(assetBundleName, out lError);
      if (lBundle == null)
      {
        // When no error was recorded, the bundle was never requested or resolved, so a generic
        // message is logged instead.
        Debug.LogError(lError ?? "Asset bundle " + assetBundleName + " is not loaded");
        return null;
      }
      UnityEngine.Object lAsset = lBundle.m_AssetBundle.LoadAsset(assetName, type);
      if (lAsset == null)
      {
        Debug.LogError(string.Format("No asset {0} of type {1} in asset bundle {2}", assetName, type, assetBundleName));
      }
      return lAsset;
    }

    /// <summary>
    /// With a queue number of 0 or more, only the head of that queue runs. For example, if two
    /// operations use queue 3, the second one's loads are not requested until the first completes.
    /// </summary>
    private void StartOperation(AssetBundleLoadOperation lOperation, int lQueue, Action lStart)
    {
      if (lQueue >= 0)
      {
        Queue<KeyValuePair<AssetBundleLoadOperation, Action>> lWaiting;
        if (!m_Queues.TryGetValue(lQueue, out lWaiting))
        {
          lWaiting = new Queue<KeyValuePair<AssetBundleLoadOperation, Action>>();
          m_Queues.Add(lQueue, lWaiting);
        }
        lWaiting.Enqueue(new KeyValuePair<AssetBundleLoadOperation, Action>(lOperation, lStart));
        // More than one entry means an earlier operation is still running at the head, so this one
        // waits with its start action.
        if (lWaiting.Count > 1)
        {
          return;
        }
      }
      // The loads are requested before the operation is added, so the manager's next Update
      // already has file reads to finish for it.
      lStart();
      m_InProgressOperations.Add(lOperation);
    }

    /// <summary>
    /// The bundle and each bundle in its manifest list (all its dependencies, indirect ones too)
    /// are asked for once.
    /// </summary>
    private void LoadAssetBundleInternal(string lAssetBundleName, bool lSync)
    {
      // Nothing is requested for a null name; the operations handle that case themselves.
      if (lAssetBundleName == null)
      {
        return;
      }
      string lName = lAssetBundleName.ToLower();
      LoadBundleEntry(lName, lSync);
      // The manifest lists indirect dependencies too, so each bundle in the chain is requested
      // directly.
      foreach (string lDependency in Manifest.GetAllDependencies(lName))
      {
        LoadBundleEntry(lDependency.ToLower(), lSync);
      }
    }

    /// <summary>
    /// A loaded bundle gains a reference; otherwise its file is read (async, or at once when
    /// lSync).
    /// </summary>
    private void LoadBundleEntry(string lName, bool lSync)
    {
      LoadedAssetBundle lLoaded;
      AssetBundleCreateRequest lRequest;
      // Each request adds one reference, so a bundle asked for by two operations ends up with a
      // count of 2.
      if (m_LoadedBundles.TryGetValue(lName, out lLoaded) && lLoaded.m_AssetBundle != null)
      {
        lLoaded.m_ReferencedCount++;
      }
      else if (m_LoadingRequests.TryGetValue(lName, out lRequest))
      {
        // The reference is held until the read finishes, then FinishLoad moves it onto the bundle.
        m_PendingReferences[lName]++;
        if (lSync)
        {
          // Reading assetBundle from an unfinished request makes Unity finish the load now rather
          // than in a later Update.
          FinishLoad(lName, lRequest.assetBundle);
        }
      }
      else
      {
        // Clears the old error so a retry starts fresh, with a count of 1 for this request.
        m_LoadingErrors.Remove(lName);
        m_PendingReferences[lName] = 1;
        string lPath = Path.Combine(BundleFolder, lName);
        if (lSync)
        {
          FinishLoad(lName, AssetBundle.LoadFromFile(lPath));
        }
        else
        {
          m_LoadingRequests.Add(lName, AssetBundle.LoadFromFileAsync(lPath));
        }
      }
    }

    /// <summary>
    /// On failure, records an error and drops the pending references. On success, creates the entry
    /// with those references. In both cases the name leaves m_LoadingRequests.
    /// </summary>
    private void FinishLoad(string lName, AssetBundle lBundle)
    {
      m_LoadingRequests.Remove(lName);
      if (lBundle == null)
      {
        m_LoadingErrors[lName] = string.Format("Failed to load asset bundle {0} from {1}", lName, Path.Combine(BundleFolder, lName));
      }
      else
      {
        LoadedAssetBundle lLoaded = new LoadedAssetBundle(lBundle, AssetBundleInterface.GetAssetBundleInfoFromName(lName));
        lLoaded.m_ReferencedCount = m_PendingReferences[lName];
        m_LoadedBundles[lName] = lLoaded;
      }
      m_PendingReferences.Remove(lName);
    }

    private void Update()
    {
      // Iterates over a copy, because FinishLoad removes entries from m_LoadingRequests during the
      // loop.
      foreach (KeyValuePair<string, AssetBundleCreateRequest> lRequest in new List<KeyValuePair<string, AssetBundleCreateRequest>>(m_LoadingRequests))
      {
        if (lRequest.Value.isDone)
        {
          FinishLoad(lRequest.Key, lRequest.Value.assetBundle);
        }
      }

      // Runs after finishing file reads, so operations see bundles that finished this frame. The
      // array copy lets operations be removed and added in the loop; any newly started operation
      // is first stepped next frame.
      foreach (AssetBundleLoadOperation lOperation in m_InProgressOperations.ToArray())
      {
        lOperation.Update();
        if (!lOperation.IsDone())
        {
          continue;
        }
        // Removed before OnComplete, so the operation is already out of the running list when its
        // callback runs.
        m_InProgressOperations.Remove(lOperation);
        lOperation.OnComplete();
        // For each queue whose head is this operation, drops it and starts the next one. For
        // example, with A and B waiting on queue 3, A's completion runs B's start action here and
        // adds B to the running list.
        foreach (Queue<KeyValuePair<AssetBundleLoadOperation, Action>> lWaiting in m_Queues.Values)
        {
          if (lWaiting.Count > 0 && lWaiting.Peek().Key == lOperation)
          {
            lWaiting.Dequeue();
            if (lWaiting.Count > 0)
            {
              lWaiting.Peek().Value();
              m_InProgressOperations.Add(lWaiting.Peek().Key);
            }
          }
        }
      }
    }
  }
}
