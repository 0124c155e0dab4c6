/*
 * Extends an async load operation with the asset it produced.
 */
using System;
using UnityEngine;

namespace BrivaRo.TalnoDex
{
    public interface IResourceAdapterRequest : IResourceAsyncOperation
    {
        UnityEngine.Object Asset { get; }
    }
}
