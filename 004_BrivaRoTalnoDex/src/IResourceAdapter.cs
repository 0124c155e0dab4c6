using System;
using UnityEngine;

namespace BrivaRo.TalnoDex
{
    /// <summary>
    /// Paths are relative to whatever root the implementation applies, so one call site can load
    /// from different folders.
    /// </summary>
    public interface IResourceAdapter
    {
        /// <summary>
        /// Loads the asset.
        /// </summary>
        /// <returns>The load.</returns>
        /// <param name="lResourcePath">L resource path.</param>
        /// <param name="lType">L type.</param>
        UnityEngine.Object Load(string lResourcePath, Type lType);

        /// <summary>
        /// Loads the asset asynchronously.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="lResourcePath">L resource path.</param>
        /// <param name="lType">L type.</param>
        IResourceAdapterRequest LoadAsync(string lResourcePath, Type lType);
    }
}
