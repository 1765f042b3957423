/*
 * Wraps a Unity WWW request as a handle. Progress and completion come from the request, which can
 * be set only once, and the Www property exposes it for reading results.
 */
using UnityEngine;

namespace CoreFoundation {
    /// <summary>
    /// WWW专用包装类
    /// </summary>
    public class WWWHandle : YieldHandle {
        private WWW www = null;
        private bool assigned = false;

        public override float Progress {
            get {
                if(www == null) {
                    return 0;
                }
                return www.progress;
            }
        }
        
        /// <summary>
        /// With no request assigned this stays false, so yielding an empty handle waits until a
        /// request is assigned and done.
        /// </summary>
        public override bool IsCompleted {
            get {
                if(www == null) {
                    return false;
                }
                return www.isDone;
            }
        }

        public WWW Www {
            get { return www; }
        }

        public WWWHandle() {
            www = null;
        }

        public WWWHandle(WWW www) {
            Assign(www);
        }

        public void Assign(WWW www) {
            if(assigned) {
                Log.Error("WWW can only be assigned once in WWWHandle.");
                return;
            }
            assigned = true;
            this.www = www;
        }
    }
}
