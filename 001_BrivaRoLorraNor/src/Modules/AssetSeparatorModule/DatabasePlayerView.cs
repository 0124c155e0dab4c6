/*
 * Serves resource loads for one bundle's AssetSeparatorDatabase, putting separately bundled meshes
 * and animation clips back onto project prefabs. CreateAndInitialise reads the database from
 * Resources and builds the view, and LoadAssetsFromBundle then fills m_LoadedAssets from the
 * bundle. Load and LoadAsync answer requests: paths the database marks as prefabs are instantiated
 * once under an inactive root, patched by the combiners and cached, while other known paths come
 * from the loaded assets or the project. UnloadBundleAssets destroys the instances and unloads the
 * assets, so loading can run again.
 */
using BrivaRo.TalnoDex;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BrivaRo.LorraNor.Modules.AssetSeparatorModule.Combiners;
using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
    public class DatabasePlayerView : MonoBehaviour, IResourceAdapter
    {
        public const string kBundleIndexName        = "AssetSeparatorBundleIndex.txt";
        public const string kAssetSeparatorDatabaseName = "AssetSeparatorDatabase.asset";

        /// <summary>
        /// Goes from Unloaded to Loading to Loaded during LoadAssetsFromBundle, and through
        /// Unloading back to Unloaded in UnloadBundleAssets.
        /// </summary>
        public enum eBundleAssetState
        {
            Unloaded,
            Loading,
            Loaded,
            Unloading
        }
        
        private string                                  m_AssetBundleFullName;

        private AssetSeparatorDatabase                  m_Database;
        /// <summary>
        /// Resource paths known to the database, built once in Initialise; paths not in it are
        /// passed straight to the project adapter.
        /// </summary>
        private Dictionary<string, ResourceFile>        m_ResourceFileDict;

        /// <summary>
        /// Run in order, mesh then animation, on every object that Combine is given.
        /// </summary>
        private ICombiner[]                             m_Combiners;

        /// <summary>
        /// Assets read from the bundle, keyed by resource path. The combiners look up replacement
        /// meshes and clips here, and an entry may hold null if the bundle returned no asset for
        /// it.
        /// </summary>
        private Dictionary<string, UnityEngine.Object>  m_LoadedAssets;
        private Transform                               m_PrefabRoot;
        /// <summary>
        /// One patched instance per prefab resource path; Load and LoadAsync return this same
        /// instance on every later request.
        /// </summary>
        private Dictionary<string, GameObject>          m_PrefabInstances;

        private IResourceAdapter                        m_ProjectResourcesAdapter;

        private bool                                    m_DebugLogging;
        
        /// <summary>
        /// True while the file map is null, as on a view whose Initialise has not run.
        /// </summary>
        public bool                                     HasContextBeenLost  => m_ResourceFileDict == null;
        
        public eBundleAssetState                        BundleAssetState { get;         private set; }

        public static DatabasePlayerView CreateAndInitialise(string lDatabaseName, bool lDebugLogging)
        {
            // Resources.Load takes paths without an extension, so database "Level1" reads
            // "Level1/AssetSeparatorDatabase".
            string lPath      = lDatabaseName + "/" + Path.GetFileNameWithoutExtension(kAssetSeparatorDatabaseName);
            // A missing asset gives null; the cast throws if something other than an
            // AssetSeparatorDatabase sits at that path.
            AssetSeparatorDatabase lDatabase = (AssetSeparatorDatabase) Resources.Load(lPath);
            if (lDatabase == null)
            {
                Debug.LogError("No database at path: " + lPath);
                return null;
            }

            // The database name also serves as the bundle name the view reports and as the
            // argument to its project adapter.
            DatabasePlayerView lView = new GameObject("Database: " + lDatabaseName).AddComponent<DatabasePlayerView>();
            lView.Initialise(lDatabaseName, lDatabase, lDebugLogging);
            return lView;
        }

        private static void DestroyEditorSafe(UnityEngine.Object lObject)
        {
            // Destroy cannot be used outside play mode, so edit-mode calls use DestroyImmediate
            // without allowing assets to be destroyed.
            if (Application.isPlaying)
            {
                Destroy(lObject);
            }
            else
            {
                DestroyImmediate(lObject, false);
            }
        }

        public void                                     Initialise(string lAssetBundleFullName, AssetSeparatorDatabase lDatabase, bool lDebugLogging) 
        {
            m_AssetBundleFullName = lAssetBundleFullName;
            m_Database            = lDatabase;
            // Used for paths the database does not list, and also to load the project prefabs and
            // assets that it does list.
            m_ProjectResourcesAdapter = new ResourceAdapterCustomRoot(m_AssetBundleFullName);
            BundleAssetState      = eBundleAssetState.Unloaded;
            m_DebugLogging        = lDebugLogging;

            
            m_ResourceFileDict    = new Dictionary<string, ResourceFile>(m_Database.m_ResourceFiles.Count);
            for (int f = 0; f < m_Database.m_ResourceFiles.Count; f++)
            {
                // When paths are duplicated, the first file is kept and later ones are logged and
                // skipped.
                if (m_ResourceFileDict.ContainsKey(m_Database.m_ResourceFiles[f].m_ResourcePath))
                {
                    Debug.LogError("Did not expect duplicate files in FileList of AssetSepratorDatabase for bundle:" + lAssetBundleFullName);
                    continue;
                }
                m_ResourceFileDict.Add(m_Database.m_ResourceFiles[f].m_ResourcePath, m_Database.m_ResourceFiles[f]);
            }

            m_Combiners = new ICombiner[]
            {
                new MeshCombiner(m_Database.m_MeshDatabase),
                new AnimCombiner(m_Database.m_AnimDatabase)
            };
            
            m_LoadedAssets = new Dictionary<string, UnityEngine.Object>();
            m_PrefabInstances = new Dictionary<string, GameObject>();
            // The root is inactive, so instances parented under it stay inactive in the hierarchy
            // whatever their own active flag.
            m_PrefabRoot = new GameObject("PrefabInstances").transform;
            m_PrefabRoot.transform.parent = this.transform;
            m_PrefabRoot.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // Drains the unload job in one go; with no per-yield limit it never pauses. While a
            // load is still running, it only logs and leaves everything loaded.
            IEnumerator lUnloadJob = UnloadBundleAssets();
            while (lUnloadJob.MoveNext()){}
        }

        /// <summary>
        /// Pairs a bundle index entry with the request started for it.
        /// </summary>
        private class LoadJob
        {
            public BundleIndex.AssetEntry AssetEntry;
            public IResourceAdapterRequest Request;
        }
        
        public IEnumerator                              LoadAssetsFromBundle(string lAssetBundleFullName, int lQueue = -1, int lConcurrentAssetLoads = -1, Action<float> lOnProgress = null)
        {
            // lQueue goes unchanged to the new AssetBundleResourceAdapter, which then serves the
            // index and every asset load.
            AssetBundleResourceAdapter lBundleAdapter = new AssetBundleResourceAdapter(lAssetBundleFullName, lQueue);
            return LoadAssetsFromBundle(lBundleAdapter, lConcurrentAssetLoads, lOnProgress);
        }

        public IEnumerator                              LoadAssetsFromBundle(IResourceAdapter lBundleAdapter, int lConcurrentAssetLoads = -1, Action<float> lOnProgress = null)
        {
            if (m_DebugLogging) Debug.Log("[AssetSeparator] Loading assets for bundle: " + m_AssetBundleFullName);
            // Loading on top of assets that were never unloaded would produce duplicate keys, so
            // the call is refused.
            if (m_LoadedAssets.Count != 0)
            {
                throw new Exception("[AssetSeparator] Error Expected previous assets to be cleared in AssetSeparator database:" + m_AssetBundleFullName);
            }

            // The index asset maps each resource path to its path inside the bundle.
            IResourceAdapterRequest lIndexRequest = lBundleAdapter.LoadAsync(m_Database.m_BundleIndexPath, typeof(TextAsset));
            while (!lIndexRequest.IsDone())
            {
                yield return null;
            }
            
                        
            TextAsset lIndexAsset = (TextAsset) lIndexRequest.Asset;

            if (lIndexAsset == null)
            {
                throw new Exception("[AssetSeparator] Expected to find BundleIndex in AssetBundle at: " + m_Database.m_BundleIndexPath);
            }

            BundleIndex lBundleIndex       = JsonUtility.FromJson<BundleIndex>(lIndexAsset.text);
            // Only the parsed index is kept; the text asset is released straight away.
            Resources.UnloadAsset(lIndexAsset);

            // The state only changes once the index is in, so during the index wait it still reads
            // as it did before the call.
            BundleAssetState               = eBundleAssetState.Loading;
            // Paths missing from the index are never queued but are still counted, so they count
            // as finished in the progress value.
            int lTotalJobs = m_Database.m_BundledAssetList.Count;
            List<LoadJob> lPendingJobs     = new List<LoadJob>(lTotalJobs);
            List<LoadJob> lActiveJobs      = new List<LoadJob>(lTotalJobs); 

            for (int i = 0; i < m_Database.m_BundledAssetList.Count; i++)
            {
                string lResourcePath       = m_Database.m_BundledAssetList[i];
                BundleIndex.AssetEntry lAssetBundleEntry;
                if (lBundleIndex.ResourceBundlePathMap.TryGetValue(lResourcePath, out lAssetBundleEntry))
                {
                    lPendingJobs.Add(new LoadJob{AssetEntry = lAssetBundleEntry});
                }
                else
                {
                    Debug.LogError(string.Format("[AssetSeparator] Expected resource in bundle at path: {0} ", lResourcePath));
                }
            }

            if (lConcurrentAssetLoads == -1)
            {
                // -1 removes the limit, so every pending job starts in the first pass.
                lConcurrentAssetLoads = Int32.MaxValue;
            }
            
            do
            {
                while (lActiveJobs.Count < lConcurrentAssetLoads && lPendingJobs.Count > 0)
                {
                    // Jobs are taken from the end of the list, so loads start in reverse order of
                    // m_BundledAssetList and removal needs no shifting.
                    LoadJob lJob = lPendingJobs[lPendingJobs.Count - 1];
                    lJob.Request = lBundleAdapter.LoadAsync(lJob.AssetEntry.m_BundlePath, typeof(UnityEngine.Object));
                    lPendingJobs.RemoveAt(lPendingJobs.Count-1);
                    lActiveJobs.Add(lJob);
                }

                // Walks backwards so that RemoveAt does not skip the next job.
                for (int i = lActiveJobs.Count - 1; i >= 0; i--)
                {
                    if (lActiveJobs[i].Request.IsDone())
                    {
                        LoadJob lJob                                     = lActiveJobs[i];
                        lActiveJobs.RemoveAt(i);

                        if (m_LoadedAssets.ContainsKey(lJob.AssetEntry.m_ResourcePath))
                        {
                            throw new Exception("[AssetSeparator] Error Did not expect duplicate resource. Bundle:" + m_AssetBundleFullName + " Asset:" + lJob.AssetEntry.m_ResourcePath);
                        }

                        // A null asset is logged but still stored, so its path stays taken and the
                        // combiners get null for it.
                        if (lJob.Request.Asset == null)
                        {
                            Debug.LogError(string.Format("[AssetSeparator] Did not expect null asset. AssetBundle: {0} Asset: {1}", m_AssetBundleFullName, lJob.AssetEntry.m_ResourcePath));
                        }
                        
                        m_LoadedAssets.Add(lJob.AssetEntry.m_ResourcePath, lJob.Request.Asset);
                    }
                }
                
                if (lOnProgress != null)
                {
                    // Progress counts jobs that are neither pending nor active, e.g. 10 total, 3
                    // pending, 2 active gives 0.5. With no bundled assets it is complete.
                    float lProgress = lTotalJobs == 0 ? 1f : (float)(lTotalJobs - lPendingJobs.Count - lActiveJobs.Count)/ (float)lTotalJobs;
                    lOnProgress.Invoke(lProgress);

                }
                
                // Records the frame to check that the yield below resumes on a later frame. That
                // holds when Unity runs this as a coroutine, but not when MoveNext is called
                // repeatedly within one frame.
                int lFrameSanity = Time.frameCount;
                
                yield return null;
                
                if (lFrameSanity == Time.frameCount && m_DebugLogging)
                {
                    Debug.LogError("[AssetSeparator] Expected yield to not return until next frame so when loading from asset bundles they can get Update calls to load. But frame has not changed, FrameCount: " + Time.frameCount);
                }
                
                
            } while (lActiveJobs.Count > 0 || lPendingJobs.Count > 0);
            
            // Reached only when no job is pending or active. The do-loop always makes at least one
            // pass, so an empty list still yields once and reports progress 1.
            BundleAssetState               = eBundleAssetState.Loaded;
        }

        public IEnumerator                              UnloadBundleAssets(int lMaxItemsPerYield = 0)
        {   
            // While a load is running, the call only logs and ends, leaving the state at Loading.
            if (BundleAssetState == eBundleAssetState.Loading)
            {
                Debug.LogError("[AssetSeparator] UnloadBundleAssets can't be done before loading task has finished");
                yield break;
            }
            
            BundleAssetState               = eBundleAssetState.Unloading;
            
            // One counter spans both phases. With lMaxItemsPerYield 2, three instances and two
            // assets, it yields after the second instance and again after the first asset.
            int lCounter = 0;
            if (m_PrefabInstances != null)
            {
                foreach (KeyValuePair<string, GameObject> lKeyValue in m_PrefabInstances)
                {
                    DestroyEditorSafe(lKeyValue.Value);
                    lCounter++;
                            
                    // Zero or less means no pauses, so the whole unload happens in a single
                    // MoveNext.
                    if (lMaxItemsPerYield > 0 && lCounter >= lMaxItemsPerYield)
                    {
                        yield return null;
                        lCounter = 0;
                    }                    
                }
                        
                // Cleared after the loop, because changing a dictionary during foreach throws.
                m_PrefabInstances.Clear();
            }
                    
            if (m_LoadedAssets != null)
            {
                foreach (KeyValuePair<string, UnityEngine.Object> lKeyValue in m_LoadedAssets) 
                {
                    // Releases each asset read from the bundle; the instances built from them were
                    // destroyed above.
                    Resources.UnloadAsset(lKeyValue.Value);
                    lCounter++;
                    if (lMaxItemsPerYield > 0 && lCounter >= lMaxItemsPerYield)
                    {
                        yield return null;
                        lCounter = 0;
                    }
                }
                m_LoadedAssets.Clear();   
            }

            BundleAssetState               = eBundleAssetState.Unloaded;
        }
        
       
        public IResourceAdapterRequest                  LoadAsync(string lResourcePath, Type lType) 
        {   
            ResourceFile lFile;
            // Unknown paths go to the project adapter unchanged; the warning is shown only with
            // debug logging.
            if (!m_ResourceFileDict.TryGetValue(lResourcePath, out lFile))
            {
                if (m_DebugLogging) Debug.LogWarning(string.Format("[AssetSeparator] Expected all files loaded to be known by the AssetSeparator database. Database: {0} File: '{1}' \n Do the asset bundles need rebuilding since adding files? Is the path correct? The database expects all resource paths to be strictly formatted so that there is minimal processing at run time. No leading '/' or backslashes, paths are case sensitive and shouldn't include extensions.", m_AssetBundleFullName, lResourcePath));
                return m_ProjectResourcesAdapter.LoadAsync(lResourcePath, lType);
            }

            // The request does no work yet: loading advances only as the caller polls IsDone or
            // Progress.
            return new DatabasePlayerViewRequest(this, lFile, lType);
        }
        
        /// <summary>
        /// Runs the Load iterator one step per IsDone call, and forwards priority to whichever
        /// project request it has started.
        /// </summary>
        class DatabasePlayerViewRequest : IResourceAdapterRequest
        {
            private IResourceAdapterRequest m_WrappedRequest;
            private IEnumerator             m_LoadJob;
            private int                     m_Priority;
            
            public DatabasePlayerViewRequest(DatabasePlayerView lParent, ResourceFile lFile, Type lType)
            {
                m_LoadJob = Load(lParent, lFile, lType);
            }
            
            private IEnumerator Load(DatabasePlayerView lParent,ResourceFile lFile, Type lType)
            {
                // Prefabs are instantiated and patched rather than returned as the project asset
                // itself.
                if (lFile.HasFlags(ResourceFile.eFlags.IsGameObject))
                {
                    GameObject lInstance;

                    if (!lParent.m_PrefabInstances.TryGetValue(lFile.m_ResourcePath, out lInstance))
                    {
                        // Assigning through the property passes on any priority that was set
                        // earlier.
                        WrappedRequest = lParent.m_ProjectResourcesAdapter.LoadAsync(lFile.m_ResourcePath, typeof(GameObject));

                        while (!m_WrappedRequest.IsDone())
                        {
                            yield return null;
                        }

                        // Another request for the same prefab may have made the instance while
                        // this one waited.
                        if (lParent.m_PrefabInstances.TryGetValue(lFile.m_ResourcePath, out lInstance))
                        {
                            Asset = lInstance;
                            yield break;
                        }
                        
                        GameObject lPrefab = WrappedRequest.Asset as GameObject;
                        if (lPrefab == null)
                        {
                            throw new Exception(string.Format("[AssetSeparator] Expected file at resource path as it was in database. File: {0} Database: {1}", lFile.m_ResourcePath, lParent.m_AssetBundleFullName));
                        }

                        // Deactivating the prefab first makes the clone start inactive, so its
                        // components do not wake before it sits under the inactive root. Both
                        // active flags are then restored.
                        bool lPrefabIsActive = lPrefab.gameObject.activeSelf;
                        if (lPrefabIsActive) lPrefab.gameObject.SetActive(false);
                        lInstance = UnityEngine.Object.Instantiate(lPrefab);
                        lInstance.name                = lPrefab.name;
                        lInstance.transform.parent    = lParent.m_PrefabRoot;

                        if (lPrefabIsActive) //Preserve prefab active state.
                        {
                            lInstance.SetActive(true);
                            lPrefab.gameObject.SetActive(true);
                        }

                        // The instance is patched before it is cached, so every later request gets
                        // the patched copy.
                        lParent.Combine(lFile.m_ResourcePath, lInstance);
                        lParent.m_PrefabInstances.Add(lFile.m_ResourcePath, lInstance);
                    }

                    Asset = lInstance;
                }
                else
                {
                    UnityEngine.Object lAsset;
                    if (lParent.m_LoadedAssets.TryGetValue(lFile.m_ResourcePath, out lAsset))
                    {
                        // Combine runs again on every such request; the combiners shown only
                        // change GameObjects.
                        lParent.Combine(lFile.m_ResourcePath, lAsset);
                        Asset = lAsset;
                    }
                    else
                    {
                        WrappedRequest = lParent.m_ProjectResourcesAdapter.LoadAsync(lFile.m_ResourcePath, lType);
                        while (!m_WrappedRequest.IsDone())
                        {
                            yield return null;
                        }
                        // A null result skips Combine and is returned as null.
                        if (m_WrappedRequest.Asset != null) lParent.Combine(lFile.m_ResourcePath, m_WrappedRequest.Asset);
                        Asset = m_WrappedRequest.Asset;
                    }
                }
            }

            public UnityEngine.Object Asset { get; private set; }
            public bool               AllowSceneActivation { get; set; }

            /// <summary>
            /// Each call advances the load by one step, and exceptions thrown by Load surface here.
            /// Once the load has finished, it keeps returning true.
            /// </summary>
            public bool               IsDone()
            {
                if (m_LoadJob == null) return true;
                if (!m_LoadJob.MoveNext())
                {
                    m_LoadJob = null;
                    return true;
                }
                return false;
            }

            public int Priority
            {
                get { return m_Priority; }
                // Also reaches a project request that has already started; later requests get the
                // priority through WrappedRequest.
                set
                {
                    m_Priority = value;
                    if (m_WrappedRequest != null) m_WrappedRequest.Priority = m_Priority;
                }
            }
            private IResourceAdapterRequest WrappedRequest
            {
                get { return m_WrappedRequest; }
                set
                {
                    m_WrappedRequest            = value;
                    m_WrappedRequest.Priority   = m_Priority;
                }
            }
            
            /// <summary>
            /// Before any project request exists, this also steps the load, through IsDone.
            /// </summary>
            public float Progress()
            {
                if (WrappedRequest != null)
                {
                    return WrappedRequest.Progress();
                }
                return IsDone() ? 1 : 0;
            }
        }
        
        /// <summary>
        /// Synchronous counterpart of LoadAsync: the same lookups, caching and patching, done at
        /// once through the project adapter's Load.
        /// </summary>
        public UnityEngine.Object                       Load(string lResourcePath, Type lType) 
        {
            ResourceFile lFile;
            if (!m_ResourceFileDict.TryGetValue(lResourcePath, out lFile))
            {
                if (m_DebugLogging) Debug.LogWarning(string.Format("[AssetSeparator] Expected all files loaded to be known by the AssetSeparator database. Database: {0} File: '{1}' \n Do the asset bundles need rebuilding since adding files? Is the path correct? The database expects all resource paths to be strictly formatted so that there is minimal processing at run time. No leading '/' or backslashes, paths are case sensitive and shouldn't include extensions.", m_AssetBundleFullName, lResourcePath));
                return m_ProjectResourcesAdapter.Load(lResourcePath, lType);
            }

            if (lFile.HasFlags(ResourceFile.eFlags.IsGameObject))
            {
                GameObject lInstance;

                if (!m_PrefabInstances.TryGetValue(lResourcePath, out lInstance))
                {
                    // The cast throws if the project adapter returns something other than a
                    // GameObject for this path.
                    GameObject lPrefab = (GameObject) m_ProjectResourcesAdapter.Load(lResourcePath, typeof(GameObject));
                    if (lPrefab == null)
                    {
                        throw new Exception(string.Format("[AssetSeparator] Expected file at resource path as it was in database. File: {0} Database: {1}", lResourcePath, m_AssetBundleFullName));
                    }

                    bool lPrefabIsActive = lPrefab.gameObject.activeSelf;
                    if (lPrefabIsActive) lPrefab.gameObject.SetActive(false);
                    lInstance = Instantiate(lPrefab);
                    lInstance.name                = lPrefab.name;
                    lInstance.transform.parent    = m_PrefabRoot;

                    if (lPrefabIsActive) //Preserve prefab active state.
                    {
                        lInstance.SetActive(true);
                        lPrefab.gameObject.SetActive(true);
                    }

                    // As in the async request, the instance is patched before it is cached.
                    Combine(lResourcePath, lInstance);
                    m_PrefabInstances.Add(lResourcePath, lInstance);
                }
                return lInstance;
            }
            else
            {
                UnityEngine.Object lAsset;
                if (m_LoadedAssets.TryGetValue(lResourcePath, out lAsset))
                {
                    Combine(lResourcePath, lAsset);
                    return lAsset;
                }
                else
                {
                    lAsset = m_ProjectResourcesAdapter.Load(lResourcePath, lType);
                    if (lAsset != null) Combine(lResourcePath, lAsset);
                    return lAsset;
                }
            }                
        }

        /// <summary>
        /// Every combiner runs even if an earlier one reported an error, and each non-null message
        /// is logged.
        /// </summary>
        private void                                    Combine(string lResourcePath, UnityEngine.Object lObject)
        {
            string lError;
            
            for (int c = 0; c < m_Combiners.Length; c++)
            {
                m_Combiners[c].OnProjectPrefabLoaded(lResourcePath, lObject, m_LoadedAssets, out lError);


                if (lError != null)
                {
                    Debug.LogError(lError);
                }
            }
        }

        public List<string>                             ListAllResourceFiles()
        {
            // Lists the database's entries as stored, including any duplicate that Initialise
            // skipped.
            List<string> lFiles = new List<string>(m_Database.m_ResourceFiles.Count);
            for (int f = 0; f < m_Database.m_ResourceFiles.Count; f++)
            {
                lFiles.Add(m_Database.m_ResourceFiles[f].m_ResourcePath);
            }
            return lFiles;
        }
    }
}
