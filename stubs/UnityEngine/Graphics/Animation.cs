// Stand-in for the Unity engine's legacy Animation, AnimationClip and AnimationState (UnityEngine): hold the clips,
// the states' settings and the curves set on a clip; nothing is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2
    }

    public enum AnimationBlendMode
    {
        Blend = 0
    }

    public enum AnimationCullingType
    {
    }

    public partial class AnimationClip : Object
    {
        /// <summary>Stand-in only: one curve set on the clip.</summary>
        public partial class Curve
        {
            public string relativePath;
            public Type type;
            public string propertyName;
            public AnimationCurve curve;
        }

        /// <summary>Stand-in only: the curves set since the last ClearCurves.</summary>
        public readonly List<Curve> curves = new List<Curve>();

        public bool legacy { get; set; }

        public float length { get; set; }

        public WrapMode wrapMode { get; set; }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.RemoveAll(c => c.relativePath == relativePath && c.type == type && c.propertyName == propertyName);
            if (curve != null)
            {
                curves.Add(new Curve { relativePath = relativePath, type = type, propertyName = propertyName, curve = curve });
            }
        }

        public void ClearCurves()
        {
            curves.Clear();
        }
    }

    public partial class AnimationState
    {
        public string name { get; set; }

        public AnimationClip clip { get; set; }

        public bool enabled { get; set; }

        public float weight { get; set; }

        public float time { get; set; }

        public int layer { get; set; }

        public WrapMode wrapMode { get; set; }

        public AnimationBlendMode blendMode { get; set; }

        /// <summary>
        /// The mixing transform is ignored, whereas Unity limits the state to that transform's
        /// subtree.
        /// </summary>
        public void AddMixingTransform(Transform mix)
        {
        }

        public void RemoveMixingTransform(Transform mix)
        {
        }
    }

    public partial class Animation : Behaviour
    {
        private readonly List<AnimationState> states = new List<AnimationState>();
        private AnimationClip defaultClip;

        /// <summary>The default clip; setting it also adds it to the clips under its name.</summary>
        public AnimationClip clip
        {
            get
            {
                return defaultClip;
            }
            set
            {
                defaultClip = value;
                if (value != null && this[value.name] == null)
                {
                    AddClip(value, value.name);
                }
            }
        }

        public AnimationCullingType cullingType { get; set; }

        public AnimationState this[string name]
        {
            get { return states.Find(s => s.name == name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            states.Add(new AnimationState { name = newName, clip = clip, wrapMode = clip.wrapMode });
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState state = this[name];
            return state != null ? state.clip : null;
        }

        public void RemoveClip(AnimationClip clip)
        {
            states.RemoveAll(s => s.clip == clip);
        }

        public void RemoveClip(string clipName)
        {
            states.RemoveAll(s => s.name == clipName);
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.enabled;
        }

        /// <summary>
        /// This does nothing, whereas Unity applies the enabled states at their current times to
        /// the animated objects.
        /// </summary>
        public void Sample()
        {
        }
    }
}
