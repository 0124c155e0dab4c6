/*
 * Adapts a Unity ResourceRequest to the IResourceAdapterRequest interface. Each member reads or
 * writes the wrapped request, so callers such as ResourceAdapterCustomRoot.LoadAsync can return
 * loads without exposing Unity's type.
 */
using System;
using UnityEngine;

namespace BrivaRo.TalnoDex
{
    public class DefaultResourcesRequest : IResourceAdapterRequest
    {
        private ResourceRequest m_Request;

        #region IResourceAdapterRequest implementation

        public UnityEngine.Object Asset
        {
            get
            {
                return m_Request.asset;
            }
        }
        #endregion

        #region IResourceAsyncOperation implementation
        /// <summary>
        /// Is the AsyncOperation done?
        /// </summary>
        public bool IsDone()
        {
            return m_Request.isDone;
        }

        /// <summary>
        /// Request Priority.
        /// </summary>
        public int Priority
        {
            set
            {
                m_Request.priority = value;
            }
        }

        /// <summary>
        /// Progress percentage
        /// </summary>
        public float Progress()
        {
            // Unity reports progress as a fraction from 0 to 1, not as a 0-100 percentage.
            return m_Request.progress;
        }
        #endregion

        /// <summary>
        /// A null request is stored as given, so every member then throws NullReferenceException.
        /// </summary>
        public DefaultResourcesRequest(ResourceRequest lOriginalRequest)
        {
            m_Request = lOriginalRequest;
        }
    }
}
