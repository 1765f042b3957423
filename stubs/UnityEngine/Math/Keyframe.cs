// Stand-in for the Unity engine's Keyframe (UnityEngine): one key of an AnimationCurve.
namespace UnityEngine
{
    public partial struct Keyframe
    {
        public Keyframe(float time, float value)
            : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time { get; set; }
        public float value { get; set; }

        // Slopes (value per time) on the way into and out of the key.
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }
}
