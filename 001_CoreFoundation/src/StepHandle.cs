/*
 * Tracks an operation made of sequential steps, where each step runs on its own handle and owns a
 * share of the total progress. Progress is the shares of finished steps plus the current handle's
 * progress times its share. For example, steps of 0.3 then 0.5 read 0.3 + 0.5 × p while the second
 * step runs.
 */
using System;
using UnityEngine;

namespace CoreFoundation {
    /// <summary>
    /// 有步骤的异步句柄
    /// </summary>
    public class StepHandle : YieldHandle {
        private YieldHandle handle = null;
        private float progress = 0.0f;
        private float length = 0.0f;

        public override float Progress {
            get {
                if(handle == null) {
                    return progress;
                }

                return progress + handle.Progress * length;
            }
        }

        public StepHandle(YieldHandle handle, float length) {
            NextStep(handle, length);
        }

        public void NextStep(YieldHandle handle, float length) {
            if(!CheckCompleted()) {
                return;
            }

            if(handle == null || length <= 0.0f) {
                Log.Exception(new ArgumentException("Invalid argument."));
                return;
            }

            progress += this.length;
            if(progress >= 1.0f) {
                // The banked share is not counted again through the old step.
                this.length = 0.0f;
                Log.Warning("Progress is out of range.");
                return;
            }

            this.handle = handle;
            // Caps the share to what is left: after 0.8 is banked, a 0.4 request becomes 0.2.
            this.length = Mathf.Min(1.0f - progress, length);
        }
    }
}
