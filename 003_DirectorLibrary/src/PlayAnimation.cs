/*
 * Plays a legacy AnimationClip on the target's Animation component as a blended clip under an
 * AnimationTrack. On enter the clip's state is enabled with the chosen wrap mode, and the track's
 * mix transform is added if set. Each stay writes time plus offset, a layer above the track's, the
 * blend weight times the track weight and the track's blend mode, then samples. Exit disables the
 * state. Reverse exit and stop also remove the mix transform, and remove the clip when this object
 * added it. Each step returns early when the clip is missing or not legacy, or there is no
 * Animation.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [DirectorGraph("Animation/Play Animation", typeof(AnimationTrack))]
    [AddComponentMenu("")]
    public class PlayAnimation : DirectorBlendClip
    {
        [DirectorRequiredField]
        [SerializeField] private AnimationClip clip = null;
        [SerializeField] private float offset = 0f;
        [SerializeField] private WrapMode warpMode = WrapMode.Once;

        /// <summary>
        /// True when State added the clip to the component, so OnReverse removes only a clip this
        /// object added.
        /// </summary>
        private bool isInList = false;
        private AnimationState stateCahce = null;
        private Animation aniCahce = null;

        /// <summary>
        /// When optimized, returns the value cached by the last unoptimized lookup. Otherwise it
        /// refreshes the cache on each access, and OnOptimize reads it before base.OnOptimize,
        /// which fills the cache.
        /// </summary>
        public Animation Anim
        {
            get
            {
                if (Optimized)
                {
                    return this.aniCahce;
                }
                else
                {
                    if (Target == null)
                        return null;
                    this.aniCahce = Target.GetComponent<Animation>();
                    return this.aniCahce;
                }
            }
        }

        public AnimationClip Clip { get { return clip; } }

        public float Offset
        {
            get { return offset; }
            set { offset = value; }
        }
        
        /// <summary>
        /// Adds the clip under its own name when the component has no state of that name, then
        /// caches the state until OnReverse clears it.
        /// </summary>
        private AnimationState State
        {
            get
            {
                if (this.stateCahce != null)
                {
                    return this.stateCahce;
                }
                else
                {
                    if (Anim[clip.name] == null)
                    {
                        Anim.AddClip(clip, clip.name);
                        this.isInList = true;
                    }
                    this.stateCahce = Anim[clip.name];
                    return this.stateCahce;
                }
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        protected override void OnStop()
        {
            base.OnStop();
            OnReverse();
        }

        protected override void OnOptimize()
        {
            // Only the first optimize goes on, and only when the clip can be played.
            if (Optimized)
                return;

            if (clip == null || !clip.legacy || Anim == null)
                return;
            
            base.OnOptimize();
        }

        protected override void OnEnter()
        {
            base.OnEnter();
            
            if (clip == null || !clip.legacy || Anim == null)
                return;

            var track = this.Parent as AnimationTrack;
            var transform = track.MixTransform;
            if (transform != null)
            {
                State.AddMixingTransform(transform);
            }
            
            State.enabled = true;
            State.wrapMode = warpMode;
        }

        protected override void OnExit()
        {
            base.OnExit();
            
            if (clip == null || !clip.legacy || Anim == null)
                return;

            State.enabled = false;
        }
        
        protected override void OnReverseEnter()
        {
            base.OnReverseEnter();
            
            if (clip == null || !clip.legacy || Anim == null)
                return;

            State.enabled = true;
            State.wrapMode = warpMode;
        }

        protected override void OnReverseExit()
        {
            base.OnReverseExit();
            OnReverse();
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);
            
            if (clip == null || !clip.legacy || Anim == null)
                return;

            var state = State;
            state.time = selfTime + offset;
            // Ordinal + 100 keeps clip states above the track's own default state at layer
            // Ordinal.
            state.layer = Ordinal + 100;
            state.weight = GetWeight(selfTime);
            state.blendMode = (this.Parent as AnimationTrack).BlendMode;

            if (!Optimized)
                Anim.cullingType = Anim.cullingType;
            
            Anim.Sample();
        }

        /// <summary>
        /// Example: a base weight of 0.8 with a track weight of 0.5 gives 0.4.
        /// </summary>
        protected override float GetWeight(float time)
        {
            var parent = this.Parent as AnimationTrack;
            return base.GetWeight(time) * parent.Weight;
        }
        
        private void OnReverse()
        {
            if (clip == null || !clip.legacy || Anim == null || State == null)
                return;
                
            State.enabled = false;
            
            var track = this.Parent as AnimationTrack;
            var transform = track.MixTransform;
            if (transform != null)
            {
                State.RemoveMixingTransform(transform);
            }

            // stateCahce is cleared together with the removal, so the next State access adds the
            // clip again.
            if (this.isInList)
            {
                Anim.RemoveClip(clip);
                this.isInList = false;
                this.stateCahce = null;
            }
        }
    }
}
