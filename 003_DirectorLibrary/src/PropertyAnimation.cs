/*
 * Builds a runtime legacy AnimationClip from serialized curve entries and plays it on the target's
 * Animation component as a blended clip under an AnimationTrack. Initialize creates the clip once,
 * named after the instance ID, and fills it through SyncDataToAnimationClip. Enter, forward or
 * reverse, finds or adds an Animation component, adds the clip under that key if missing and
 * enables its state. Each stay writes wrap mode, layer, weight, blend mode and time, then samples.
 * Exit disables the state.
 */
using System;
using System.Collections.Generic;
using CoreFoundation.Helpers;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [DirectorGraph("Animation/Property Animation", typeof(AnimationTrack))]
    [AddComponentMenu("")]
    public class PropertyAnimation : DirectorBlendClip
    {
        [Serializable]
        public struct CurveAnimationData
        {
            /// <summary>
            /// Path from the target to the animated object, in the form SetCurve takes.
            /// </summary>
            [SerializeField] private string relativePath;
            /// <summary>
            /// Type name resolved through ReflectHelper.GetType; entries whose type can't be found
            /// are skipped on sync.
            /// </summary>
            [SerializeField] private string type;
            [SerializeField] private string propertyName;
            [SerializeField] private AnimationCurve curve;

            public string RelativePath
            {
                get { return relativePath; }
                set { relativePath = value; }
            }

            public string Type
            {
                get { return type; }
                set { type = value; }
            }

            public string PropertyName
            {
                get { return propertyName; }
                set { propertyName = value; }
            }

            public AnimationCurve Curve
            {
                get { return curve; }
                set { curve = value; }
            }
        }

        [SerializeField] [HideInInspector] private List<CurveAnimationData> curveDatas = new List<CurveAnimationData>();
        [SerializeField] private WrapMode wrapMode = WrapMode.Once;

        private AnimationClip clip;
        private Animation anim;
        private AnimationState state;
        private string animKey;
        
        public List<CurveAnimationData> CurveDatas { get { return curveDatas; } }
        public AnimationClip Clip { get { return clip; } }

        public WrapMode WrapMode
        {
            get { return wrapMode; }
            set { wrapMode = value; }
        }

        /// <summary>
        /// Clears every curve before adding them back, so removed entries disappear. Does nothing
        /// before OnInitialize has made the clip.
        /// </summary>
        public void SyncDataToAnimationClip()
        {
            if (clip == null)
                return;
            
            clip.ClearCurves();
            
            for (int i = 0, imax = curveDatas.Count; i < imax; ++i)
            {
                var data = curveDatas[i];
                var type = ReflectHelper.GetType(data.Type);
                if (type == null)
                    continue;
                clip.SetCurve(data.RelativePath, type, data.PropertyName, data.Curve);
            }
            
            clip.wrapMode = wrapMode;
        }

        protected override void OnEnter()
        {
            base.OnEnter();
            DoEnter();
        }

        protected override void OnExit()
        {
            base.OnExit();
            DoExit();
        }

        protected override void OnReverseEnter()
        {
            base.OnReverseEnter();
            DoEnter();
        }

        protected override void OnReverseExit()
        {
            base.OnReverseExit();
            DoExit();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            if (string.IsNullOrEmpty(animKey))
            {
                // The instance ID makes the key unique per object, so several of these clips on
                // one Animation don't clash by name.
                animKey = this.GetInstanceID().ToString();
            }

            if (clip == null)
            {
                clip = new AnimationClip();
                clip.legacy = true;
                clip.name = animKey;
                // DontSave keeps the generated clip from being saved with the scene.
                clip.hideFlags = HideFlags.DontSave;
            }
            
            SyncDataToAnimationClip();
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);

            // Nothing is played until an enter has found the component and state.
            if (!anim || state == null)
                return;

            if (!state.enabled)
            {
                state.enabled = true;
            }

            state.wrapMode = wrapMode;
            // Same Ordinal + 100 layering as PlayAnimation, above the track's own state.
            state.layer = Ordinal + 100;
            state.weight = GetWeight(selfTime);
            state.blendMode = (this.Parent as AnimationTrack).BlendMode;
            state.time = selfTime;
            anim.Sample();
        }

        protected override float GetWeight(float time)
        {
            var parent = this.Parent as AnimationTrack;
            return base.GetWeight(time) * parent.Weight;
        }
        
        private void DoEnter()
        {
            if (Target == null)
                return;
            
            if (!anim)
            {
                anim = Target.gameObject.GetComponent<Animation>();
            }
            if (!anim)
            {
                anim = Target.gameObject.AddComponent<Animation>();
                // The added component is also DontSave, so it is not saved with the scene either.
                anim.hideFlags = HideFlags.DontSave;
            }
            // Checked first, so entering again reuses the clip already added instead of adding it
            // twice.
            if (anim.GetClip(animKey) == null)
            {
                anim.AddClip(clip, animKey);
            }
            state = anim[animKey];
            state.enabled = true;
        }
        
        private void DoExit()
        {
            if (state != null)
            {
                state.enabled = false;
            }
        }
    }
}
