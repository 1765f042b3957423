/*
 * Wraps a Unity AsyncOperation so it can be yielded and tracked like any other handle. Progress
 * and completion are read straight from the wrapped operation. The operation can be set only once,
 * either through the constructor or by a later Assign call.
 */
using System;
using UnityEngine;

namespace CoreFoundation {
    /// <summary>
    /// Unity异步操作专用包装类
    /// </summary>
    public class AsyncOperationHandle : YieldHandle {
        private AsyncOperation asyncOperation = null;
        /// <summary>
        /// Set by the first Assign even when that call passes null, so a null assignment still
        /// blocks any later one.
        /// </summary>
        private bool assigned = false;

        public override float Progress {
            get {
                if(asyncOperation == null) {
                    return 0;
                }
                return asyncOperation.progress;
            }
        }

        public override bool IsCompleted {
            get {
                if(asyncOperation == null) {
                    return false;
                }
                return asyncOperation.isDone;
            }
        }
        
        public AsyncOperationHandle() {
            asyncOperation = null;
        }

        public AsyncOperationHandle(AsyncOperation asyncOperation) {
            Assign(asyncOperation);
        }

        public void Assign(AsyncOperation asyncOperation) {
            if(assigned) {
                Log.Error("AsyncOperation can only be assigned once.");
                return;
            }
            assigned = true;
            this.asyncOperation = asyncOperation;
        }
    }
}
