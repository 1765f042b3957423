/*
 * Drives a legacy Animation component on the track's target over the timeline. On play it takes
 * the component's default clip state, enables it and loops it. Each tick it works out a blend
 * weight from the playback time, then writes layer, weight and time into that state and samples.
 * Stopping disables the state and drops it. PlayAnimation and PropertyAnimation clips on this
 * track read Weight and BlendMode from it, so the track's weight scales theirs.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [DirectorIcon("Animation Icon")]
    [DirectorContainer("Animation Track", typeof(DirectorActorGroup))]
    [AddComponentMenu("")]
    public class AnimationTrack : DirectorTrack
    {
        [SerializeField] private float blendInTime = 0f;
        [SerializeField] private float blendOutTime = 0f;
        [SerializeField] private float maxWeight = 1f;
        [SerializeField] private AnimationBlendMode blendMode = AnimationBlendMode.Blend;
        [SerializeField] private Transform mixTransform = null;
        
        private float weight = 0f;
        private AnimationState state = null;

        public float Weight { get { return weight; } }
        public AnimationBlendMode BlendMode { get { return blendMode; } }
        public Transform MixTransform { get { return mixTransform; } }

        public float BlendInTime
        {
            get { return blendInTime; }
            set { blendInTime = value; }
        }
        
        public float BlendOutTime
        {
            get { return blendOutTime; }
            set { blendOutTime = value; }
        }
        
        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        protected override void OnTick(float playbackTime)
        {
            base.OnTick(playbackTime);

            weight = GetWeight(playbackTime);

            if (state == null)
                return;

            // Ordinal is used as the layer, so child clips at Ordinal + 100 sit on higher layers
            // than this default state.
            state.layer = Ordinal;
            state.weight = weight;
            state.time = playbackTime;
            
            Ani.Sample();
        }
        
        protected override void OnPlay()
        {
            base.OnPlay();

            // Nothing is taken when there is no Animation, no default clip, a non-legacy clip or
            // the clip is already playing. State then stays null and OnTick only updates weight.
            if (Ani == null || Ani.clip == null || !Ani.clip.legacy || Ani.IsPlaying(Ani.clip.name))
                return;
            
            state = Ani[Ani.clip.name];
            state.enabled = true;
            state.blendMode = AnimationBlendMode.Blend;
            state.wrapMode = WrapMode.Loop;
        }
        
        protected override void OnStop()
        {
            base.OnStop();
            if (state == null)
                return;
            state.enabled = false;
            state = null;
        }
        
        /// <summary>
        /// Ramps up over blendInTime from the start and down over blendOutTime before
        /// Player.Duration, then scales by maxWeight. Example with duration 10, blendIn 2, blendOut
        /// 4 and maxWeight 0.5: time 1 gives 1/2 * 0.5 = 0.25, time 5 gives 0.5, and time 8 leaves
        /// 2 seconds, giving 2/4 * 0.5 = 0.25. Blend-in is checked first when the two overlap.
        /// </summary>
        private float GetWeight(float time)
        {
            var result = 1f;
            var duration = Player.Duration;
            var remainTime = duration - time;
            
            if (time < this.blendInTime)
            {
                result = time / this.blendInTime;
            }
            else if(remainTime < this.blendOutTime)
            {
                result = remainTime / this.blendOutTime;
            }

            return result * maxWeight;
        }

        
        /// <summary>
        /// Looked up on each access, not cached; null when there is no target.
        /// </summary>
        private Animation Ani
        {
            get
            {
                if (Target == null)
                    return null;
                return Target.GetComponent<Animation>();
            }
        }
        
        private float ClipLength
        {
            get { return Ani.clip.length; }
        }
    }
}
