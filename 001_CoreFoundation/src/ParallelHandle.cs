/*
 * Combines several handles that run side by side into one, giving each a share of the total
 * progress. Progress is the weighted sum of the children's progress. Completion needs every child
 * done plus a Complete or Interrupt call on this handle itself. The constructor splits shares
 * evenly, and Add hands out whatever remains below 1.
 */
using System.Collections.Generic;
using UnityEngine;


namespace CoreFoundation {
    /// <summary>
    /// 平行异步操作
    /// </summary>
    public class ParallelHandle : YieldHandle {
        /// <summary>
        /// Maps each child to its weight; Dictionary.Add throws if the same handle is passed twice.
        /// </summary>
        private Dictionary<YieldHandle, float> handleMap = new Dictionary<YieldHandle, float>();

        public override float Progress {
            get {
                float sum = 0.0f;
                var enumerator = handleMap.GetEnumerator();
                while(enumerator.MoveNext()) {
                    sum += enumerator.Current.Key.Progress * enumerator.Current.Value;
                }

                return sum;
            }
        }

        public override bool IsCompleted {
            get {
                var enumerator = handleMap.GetEnumerator();
                while(enumerator.MoveNext()) {
                    if(!enumerator.Current.Key.IsCompleted) {
                        return false;
                    }
                }
                return base.IsCompleted;
            }
        }

        public ParallelHandle(params YieldHandle[] handles) {
            if(handles == null || handles.Length == 0) {
                return;
            }

            // Even split: for example, four handles get 0.25 each.
            float length = 1.0f / handles.Length;
            for(int i = 0; i < handles.Length; ++i) {
                handleMap.Add(handles[i], length);
            }
        }

        public void Add(YieldHandle handle, float length) {
            if(!CheckCompleted()) {
                return;
            }

            if(handle == null || length <= 0.0f) {
                Debug.LogException(new System.ArgumentException("Invalid argument."));
                return ;
            }

            float sum = 0.0f;
            var enumerator = handleMap.GetEnumerator();
            while(enumerator.MoveNext()) {
                sum += enumerator.Current.Value;
            }

            if(sum >= 1.0f) {
                Log.Warning("Total progress is out of range.");
                return;
            }

            // Clamps to the unclaimed share: with 0.75 already given out, a request of 0.5 is
            // stored as 0.25.
            length = Mathf.Min(1.0f - sum, length);
            handleMap.Add(handle, length);
        }
    }
}
