	/*
	 * Puts separately loaded meshes back onto a prefab instance. For a GameObject listed in the
	 * MeshDatabase under its resource path, each recorded MeshFilter and SkinnedMeshRenderer is
	 * found by its path under the prefab root. Each is then given the mesh stored in the
	 * loaded-asset dictionary under its mesh entry's replacement path. Failures are reported
	 * through lError, and the pass carries on with the next component.
	 */
	using System;
	using System.Collections.Generic;
    using UnityEngine;

	namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule.Combiners
	{
	    public class MeshCombiner : ICombiner
        {
            /// <summary>
            /// Supplies MeshGameObjects keyed by resource path, and the m_MeshEntries list that the
            /// component indices point into.
            /// </summary>
            private MeshDatabase        m_MeshDatabase;
		
            public MeshCombiner(MeshDatabase lMeshDatabase)
            {
                m_MeshDatabase = lMeshDatabase;
            }
		
            public void OnProjectPrefabLoaded(string lResourcePath, UnityEngine.Object lPrefab, Dictionary<string, UnityEngine.Object> lLoadedAssets, out string lError)
            {
                GameObject lPrefabObject = lPrefab as GameObject;
                // Null means no problem; each failure overwrites the previous message, so only the
                // last one is returned.
                lError = null;
                
                // Objects that are not GameObjects, and prefabs absent from MeshGameObjects, are
                // left as they are with no error.
                if (lPrefabObject)
                {
                    Transform lPrefabTransform = lPrefabObject.transform;
				
                    MeshGameObject lMeshGameObject;
                    if (m_MeshDatabase.MeshGameObjects.TryGetValue(lResourcePath, out lMeshGameObject))  // If this prefab is on the Meshs list (mesh filter)
                    {
                        // With the prefab instance, re-find the relative transform coresponding to the stored transform and set it to use the container's mesh instance
                        for (int i = 0; i < lMeshGameObject.m_MeshFilterComponents.Count; i++)
                        {
                            MeshComponent   lComponent  = lMeshGameObject.m_MeshFilterComponents[i];
                            // An index outside m_MeshEntries throws here instead of being reported
                            // through lError.
                            MeshEntry       lMeshEntry  = m_MeshDatabase.m_MeshEntries[lComponent.m_MeshEntryIndex];
                            // Transform.Find takes a path relative to the prefab root, such as a
                            // slash-separated child path, and returns null if nothing is at that
                            // path.
                            Transform       lTransform  = lPrefabTransform.Find(lComponent.m_ComponentPath);
                            if (lTransform == null)
                            {
                                lError = String.Format("[MeshCombine] Expected transform {0} to exist in prefab: {1}", lComponent.m_ComponentPath, lResourcePath); 
                                continue;
                            }
                            MeshFilter lMeshFilter = lTransform.GetComponent<MeshFilter>();
                            if (lMeshFilter == null)
                            {
                                lError = String.Format("[MeshCombine] Expected transform {0} to have mesh component in prefab: {1}", lComponent.m_ComponentPath, lResourcePath); 
                                continue;
                            }
				            UnityEngine.Object lMesh;
				            if (lLoadedAssets.TryGetValue(lMeshEntry.m_ReplacementMeshPath, out lMesh))
				            {
				                // sharedMesh assigns the loaded mesh object itself to the filter;
				                // the cast throws if the stored object is not a Mesh.
				                lMeshFilter.sharedMesh = (UnityEngine.Mesh)lMesh;
				            }
				            else
				            {
				                // With no loaded mesh, the filter keeps whatever mesh the prefab
				                // already had.
				                lError = String.Format("Expected {0} to be in loaded assets for prefab: {1}", lMeshEntry.m_ReplacementMeshPath, lResourcePath);   
				            }
                        }
				
                        // Repeat the same for skinned meshes
                        for (int i = 0; i < lMeshGameObject.m_SkinnedMeshComponents.Count; i++)
                        {
                            MeshComponent           lSkinnedComponent           = lMeshGameObject.m_SkinnedMeshComponents[i];
                            // Skinned components index the same m_MeshEntries list as the
                            // MeshFilter components.
                            MeshEntry               lSkinnedMeshEntry           = m_MeshDatabase.m_MeshEntries[lSkinnedComponent.m_MeshEntryIndex];
                            // As in the MeshFilter loop, a missing transform or renderer is reported
                            // and skipped.
                            Transform               lSkinnedTransform           = lPrefabTransform.Find(lSkinnedComponent.m_ComponentPath);
                            if (lSkinnedTransform == null)
                            {
                                lError = String.Format("[MeshCombine] Expected transform {0} to exist in prefab: {1}", lSkinnedComponent.m_ComponentPath, lResourcePath); 
                                continue;
                            }
                            SkinnedMeshRenderer     lSkinnedMeshRenderer        = lSkinnedTransform.GetComponent<SkinnedMeshRenderer>();
                            if (lSkinnedMeshRenderer == null)
                            {
                                lError = String.Format("[MeshCombine] Expected transform {0} to have skinned mesh component in prefab: {1}", lSkinnedComponent.m_ComponentPath, lResourcePath); 
                                continue;
                            }
                            UnityEngine.Object      lMesh;
                            if (lLoadedAssets.TryGetValue(lSkinnedMeshEntry.m_ReplacementMeshPath, out lMesh))
                            {
                                // Same rule as the MeshFilter path: the cast throws for an object
                                // that is not a Mesh.
                                lSkinnedMeshRenderer.sharedMesh = (UnityEngine.Mesh)lMesh;
                            }
                            else
                            {
                                // Here too, the renderer keeps its existing mesh.
                                lError = String.Format("Expected {0} to be in loaded assets for prefab: {1}", lSkinnedMeshEntry.m_ReplacementMeshPath, lResourcePath);   
                            }
                        }
                    }
                }
            }
        }
	}
