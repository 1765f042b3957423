/*
 * Base for actions that write one Animator parameter named by paramName, and that record and
 * restore the Animator's layer 0 state around it. A static map holds, per Animator, a stack of the
 * optimized parameter actions that have cached on it. Restoring pops the top entry and re-applies
 * the parameter of the one now on top, so the earlier value comes back. Initialize creates the
 * stack and shutdown removes it.
 */
using System;
using System.Collections.Generic;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    public abstract class MecanimParameter : MecanimEvent
    {
        [HideInInspector] [SerializeField] private string paramName = string.Empty;
        
        /// <summary>
        /// Full path hash of the Animator's layer 0 state, recorded in OnCaching; stop and restore
        /// play it again, and it stays 0 when caching was skipped.
        /// </summary>
        private int stateNameHash = 0;
        
        private static Dictionary<Animator, Stack<MecanimParameter>> playbackMap = new Dictionary<Animator, Stack<MecanimParameter>>();

        protected override void OnInitialize()
        {
            base.OnInitialize();
            var animator = AnimatorCache;
            if (animator == null)
                return;
            if (!playbackMap.ContainsKey(animator))
            {
                playbackMap.Add(animator, new Stack<MecanimParameter>());
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            var animator = AnimatorCache;
            if (animator != null)
            {
                animator.Play(this.stateNameHash, 0);
            }
        }

        protected override void OnShutdown()
        {
            var animator = AnimatorCache;
            if (animator != null)
            {
                playbackMap.Remove(animator);
            }
            base.OnShutdown();
        }

        protected override void OnCaching()
        {
            base.OnCaching();

            var animator = AnimatorCache;

            if (animator == null || paramName == string.Empty)
                return;

            SetParamter();

            // Unoptimized runs set the parameter but skip recording the state and pushing onto the
            // stack.
            if (!Optimized)
                return;

            this.stateNameHash = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;

            // OnInitialize added this Animator's stack; another timeline's shutdown on the same
            // Animator may have removed it since, which leaves none.
            Stack<MecanimParameter> list;
            playbackMap.TryGetValue(animator, out list);
            if (list != null)
            {
                list.Push(this);
            }
        }

        protected override void OnRestoring()
        {
            base.OnRestoring();
            
            var animator = AnimatorCache;
            
            if (animator == null || !Application.isPlaying)
                return;

            animator.Play(this.stateNameHash, 0);

            Stack<MecanimParameter> list;
            playbackMap.TryGetValue(animator, out list);
            // With fewer than two entries there is no earlier action to fall back to, so the stack
            // is left alone.
            if (list == null || list.Count < 2)
                return;

            list.Pop();
            if(list.Peek() != null)
            {
                list.Peek().SetParamter();
            }
        }

        protected string ParamName { get { return paramName; } }

        protected abstract void SetParamter();
    }
}
