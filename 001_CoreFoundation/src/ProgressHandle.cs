/*
 * A handle whose progress is set by hand through SetProgress, which is refused once the handle has
 * completed; completion still comes from Complete.
 */
using UnityEngine;


namespace CoreFoundation {
    public class ProgressHandle : YieldHandle {
        private float progress = 0;
		public override float Progress { get { return progress; } }

		public ProgressHandle() {
            progress = 0;
        }

		public ProgressHandle(float progress) {
			this.progress = progress;
		}

        public void SetProgress(float progress) {
            if(!CheckCompleted()) {
                return;
            }
            this.progress = progress;
        }
    }
}
