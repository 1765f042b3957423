using System.Collections;

namespace CoreFoundation
{
    /// <summary>
    /// Application setup interface.
    /// </summary>
    public interface IAppSetup
    {
        /// <summary>
        /// This is lower case, unlike the other members; implementers must match the name exactly.
        /// </summary>
        void init();

        /// <summary>
        /// Prepare and awake.
        /// </summary>
        IEnumerator Prepare();

        /// <summary>
        /// Initialize and start.
        /// </summary>
        IEnumerator Initialize();

        /// <summary>
        /// Called when the loading overed and game will be setup.
        /// </summary>
        void OnInitialized();

        /// <summary>
        /// Called when the game was quit.
        /// </summary>
        void OnShutdown();
    }
}
