/*
 * Base for Director actions that work on the target's Animator. Once OnOptimize has run, the
 * Animator is cached; before that, each access looks it up again through GetComponent.
 */
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [DirectorCheckComponent(typeof(Animator), true)]
    public abstract class MecanimEvent : DirectorAction
    {
        public Animator AnimatorCache
        {
            get { return Optimized ? this.animatorCache : GetAnimator(); }
        }
        
        private Animator animatorCache;
        
        private Animator GetAnimator()
        {
            if (Target == null)
                return null;
            return Target.GetComponent<Animator>();
        }

        protected override void OnOptimize()
        {
            this.animatorCache = GetAnimator();
            base.OnOptimize();
        }
    }
}
