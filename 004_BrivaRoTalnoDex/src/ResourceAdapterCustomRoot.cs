using System;
using System.Linq;
using UnityEngine;

namespace BrivaRo.TalnoDex
{
    /// <summary>
    /// The custom root path must not contain backslashes '\'.
    /// Path can not start with a slash '/'.
    /// A trailing slash '/' is appended when missing; an empty string uses the default Resources directory.
    /// </summary>
    public class ResourceAdapterCustomRoot : IResourceAdapter
    {
        private string _customRoot;
        public string CustomRoot
        {
            get { return _customRoot; }
            private set { _customRoot = value; }
        }

        /// <summary>
        /// Constructor to set a custom root path for all the methods
        /// of the ResourceAdapter.
        /// </summary>
        /// <param name="lCustomRoot">L custom root.</param>
        public ResourceAdapterCustomRoot(string lCustomRoot)
        {
            // Both checks run on the untrimmed argument, so a leading space before a slash passes.
            // A null argument throws a NullReferenceException here, before any message. The
            // message also names a missing trailing slash, which is never rejected.
            if (lCustomRoot.Contains('\\') ||
                lCustomRoot.StartsWith("/"))
            {
                throw new Exception("CustomRootResourcesAdapter did not expect a path containing backslashes, starting with a forward slash or ending without a forward slash '/' ");
            }
            else
            {
                CustomRoot = lCustomRoot.Trim();
                // Tests the untrimmed argument while CustomRoot holds the trimmed value. "  " is
                // stored as "" and still gets '/', giving "/"; "Sprites/ " gets no slash added, so
                // CustomRoot stays "Sprites/".
                if (lCustomRoot.Length > 0 && !lCustomRoot.EndsWith("/"))
                {
                    CustomRoot += '/';
                }
            }
        }

        #region IResourceAdapter implementation

        /// <summary>
        /// Load with a custom root path from the resource path.
        /// </summary>
        /// <param name="lResourcePath">Resource path.</param>
        /// <param name="lType">L type.</param>
        public UnityEngine.Object Load(string lResourcePath, Type lType)
        {
            // Plain concatenation: root "Sprites/" and path "Hero" load "Sprites/Hero"; an empty
            // root loads straight from Resources.
            return Resources.Load(CustomRoot + lResourcePath, lType);
        }

        /// <summary>
        /// LoadAsync with a custom root path from the resource path.
        /// </summary>
        /// <param name="lResourcePath">Resource path.</param>
        /// <param name="lType">L type.</param>
        public IResourceAdapterRequest LoadAsync(string lResourcePath, Type lType)
        {
            // The Unity request is wrapped, so callers poll through IResourceAdapterRequest rather
            // than ResourceRequest.
            return new DefaultResourcesRequest(Resources.LoadAsync(CustomRoot + lResourcePath, lType));
        }

        #endregion


    }
}
