using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AssetBundles;
using UnityEngine.SceneManagement;
using System;
using BrivaRo.FFUtility;
using BrivaRo.FFAssetBundles;
using BrivaRo.TalnoDex;

namespace BrivaRo.LorraNor
{
  /// <summary>
  /// Implements IEnumerator so a coroutine can yield on it. MoveNext stays true until IsDone, and
  /// Current is null, so the coroutine waits one frame per step.
  /// </summary>
  public abstract class AssetBundleLoadOperation : IEnumerator, IResourceAsyncOperation
  {
    public string m_AssetBundleName;
    protected Action<AssetBundleLoadedArgs> _onComplete;

    /// <summary>
    /// Returns true while it still needs polling for the bundle, and false once no further stepping
    /// is needed.
    /// </summary>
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

    /// <summary>
    /// Does nothing; an operation cannot be restarted.
    /// </summary>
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

    public override bool Update()
    {
      // A null bundle name means there is nothing to load, and IsDone reports true at once.
      if (m_AssetBundleName == null)
      {
        return false;
      }
      m_Bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
      if (m_Bundle != null)
      {
        return false;
      }

      // An error stops polling; IsDone then reports done so waiters are released.
      if (m_DownloadingError != null)
      {
        return false;
      }
      return true;
    }

    public override bool IsDone()
    {
      // An error counts as done, and each call logs it again.
      if (m_DownloadingError != null)
      {
        Debug.LogError(m_DownloadingError);
        return true;
      }
      return (m_AssetBundleName == null || m_Bundle != null);// "OR" asset bundle null and it done
    }

    /// <summary>
    /// Callback exceptions are caught and logged, so they never reach whoever is stepping the
    /// operation.
    /// </summary>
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

      // Queries the manager again rather than using m_Bundle, which also refreshes
      // m_DownloadingError.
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
    /// All or nothing: 0 until the bundle is loaded, then 1. It stays 0 after an error.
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

    /// <summary>
    /// Only stored; this operation starts no scene request to forward it to.
    /// </summary>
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

  public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
  {
    protected string m_LevelName;
    protected bool m_IsAdditive;
    protected string m_DownloadingError;
    protected AsyncOperation m_Request;
    protected int m_Priority;
    /// <summary>
    /// Defaults to true, so the scene activates as soon as it loads unless a caller holds it back.
    /// </summary>
    protected bool m_AllowSceneActivation = true;

    /// <summary>
    /// Takes no callback, so _onComplete stays null and OnComplete invokes nothing.
    /// </summary>
    public AssetBundleLoadLevelOperation(string assetbundleName, string levelName, bool isAdditive)
    {
      m_AssetBundleName = assetbundleName;
      m_LevelName = levelName;
      m_IsAdditive = isAdditive;
    }

    public override bool Update()
    {
      // Once the scene request exists, Unity drives it and there is nothing left to step.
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
        // Applies settings made before the request existed.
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
      // With allowSceneActivation false, Unity's request stops near 0.9 progress and isDone stays
      // false until activation is allowed.
      return m_Request != null && m_Request.isDone;
    }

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
    public override bool AllowSceneActivation
    {
      get
      {
        return m_AllowSceneActivation;
      }
      // Forwards to a live request so a caller can release a scene that was held back.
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

  public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation, IResourceAdapterRequest
  {
    /// <summary>
    /// Null until the load request has finished.
    /// </summary>
    public abstract UnityEngine.Object Asset { get; }
    /// <summary>
    /// An "as" cast, so it returns null when the asset is not of type T.
    /// </summary>
    public T GetAsset<T>() where T : UnityEngine.Object
    {
      return Asset as T;
    }
  }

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

    public override bool Update()
    {
      // Only one asset request is ever started per operation.
      if (m_Request != null || m_AssetBundleName == null)
      {
        return false;
      }

      LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
      if (bundle != null)
      {
        // m_Type limits the lookup to assets of that type.
        m_Request = bundle.m_AssetBundle.LoadAssetAsync(m_AssetName, m_Type);
        // Applies a priority set before the request existed.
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
      // A null bundle name counts as done at once, and Asset then stays null.
      return (m_AssetBundleName == null || (m_Request != null && m_Request.isDone));
    }

    public override void OnComplete()
    {
      // With no bundle name, the callback still runs, with a null bundle.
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
}
