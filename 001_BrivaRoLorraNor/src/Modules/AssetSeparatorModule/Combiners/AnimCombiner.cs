/*
 * Restores animation clips on a prefab instance once those clips have been loaded separately. For
 * a GameObject whose resource path is in the AnimationDatabase, each recorded component path is
 * found under the prefab root. Its Animation component then gets its default clip and extra clips
 * from the loaded-asset dictionary, looked up by each clip entry's replacement path. Problems are
 * gathered into a message returned through lError instead of stopping the pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule.Combiners
{
    public class AnimCombiner : ICombiner
    {
        private AnimationDatabase m_AnimDatabase;

        public AnimCombiner(AnimationDatabase lAnimDatabase)
        {
            m_AnimDatabase = lAnimDatabase;
        }

        public void OnProjectPrefabLoaded(string lResourcePath, UnityEngine.Object lPrefab, Dictionary<string, UnityEngine.Object> lLoadedAssets, out string lError)
        {
            GameObject lPrefabObject = lPrefab as GameObject;
            // lError stays null when nothing went wrong; each later problem overwrites the
            // previous message, so at most one message is returned.
            lError = null;
            string lSilencableErrors = null;
            // Objects that are not GameObjects, and prefabs missing from AnimPrefabs, are left
            // untouched with no error.
            if (lPrefabObject)
            {
                Transform lPrefabTransform = lPrefabObject.transform;
                
                AnimationPrefabEntry lAnimationPrefab;
                if (m_AnimDatabase.AnimPrefabs.TryGetValue(lResourcePath, out lAnimationPrefab))
                {
                    for (int c = 0; c < lAnimationPrefab.m_Components.Count; c++)
                    {
                        AnimationComponentEntry lEntry   = lAnimationPrefab.m_Components[c];
                        // A missing transform or Animation component is reported and skipped.
                        Transform               lTransform = lPrefabTransform.Find(lEntry.m_ComponentPath);
                        Animation               lComp    = lTransform != null ? lTransform.GetComponent<Animation>() : null;
                        if (lComp == null)
                        {
                            lSilencableErrors = String.Format("[AnimCombine] Expected transform {0} to have animation component in prefab: {1}", lEntry.m_ComponentPath, lResourcePath);
                            continue;
                        }

                        // -1 marks that there is no default clip to restore, so the component's
                        // current clip is kept.
                        if (lEntry.m_RootAnimClipIndex != -1)
                        {
                            lComp.clip = GetLoadedAnimationClip(lLoadedAssets, lResourcePath, lEntry.m_RootAnimClipIndex, ref lSilencableErrors);
                        }
                        
                        for (int clip = 0; clip < lEntry.m_AnimClipIndices.Count; clip++)
                        {
                            int lAnimClipIndex                  = lEntry.m_AnimClipIndices[clip];
                            AnimationClip lAnimClip             = GetLoadedAnimationClip(lLoadedAssets, lResourcePath, lAnimClipIndex, ref lSilencableErrors);
                            
                            // Clips that could not be found are skipped; each clip that is found
                            // is added under its own name.
                            if (lAnimClip != null) lComp.AddClip(lAnimClip, lAnimClip.name);
                        }
                    }
                }
            }
            if (!String.IsNullOrEmpty(lSilencableErrors))
            {
                lError = lSilencableErrors;
            }
        }

        private AnimationClip GetLoadedAnimationClip(Dictionary<string, UnityEngine.Object> lLoadedAssets, string lSourcePrefabResource, int lClipIndex, ref string lError)
        {
            // The clip index points into m_AnimEntries, and that entry's replacement path is the
            // key into the loaded assets.
            string lClipPath = m_AnimDatabase.m_AnimEntries[lClipIndex].m_ReplacementClipPath;
            UnityEngine.Object lClip;
            if (lLoadedAssets.TryGetValue(lClipPath, out lClip))
            {
                // The cast throws if the stored object is not an AnimationClip.
                return (AnimationClip)lClip;    
            }

            lError = String.Format("Expected {0} to be in loaded assets for prefab: {1}", lClipPath, lSourcePrefabResource);
            return null;
        }
    }
}
