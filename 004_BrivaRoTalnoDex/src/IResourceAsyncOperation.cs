using System;

namespace BrivaRo.TalnoDex
{
    /// <summary>
    /// Callers poll these members; nothing here signals completion by itself.
    /// </summary>
    public interface IResourceAsyncOperation
    {
        /// <summary>
        /// Is the AsyncOperation done?
        /// </summary>
        bool IsDone();

        /// <summary>
        /// Request Priority.
        /// </summary>
        int Priority { set; }

        /// <summary>
        /// Progress percentage
        /// </summary>
        float Progress();
    }
}
