using System;

namespace CoreFoundation
{
    /// <summary>
    /// Object that can perform initialization.
    /// </summary>
    public interface IInitializable
    {
        /// <summary>
        /// Is it initialized
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Initialize
        /// </summary>
        bool Initialize();

        /// <summary>
        /// Shutdown
        /// </summary>
        bool Shutdown();
    }
}
