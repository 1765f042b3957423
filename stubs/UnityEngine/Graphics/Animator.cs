// Stand-in for the Unity engine's Animator and AnimatorStateInfo (UnityEngine): keeps the parameters set on it, the
// last state played and the recorder and playback settings, and records the calls; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct AnimatorStateInfo
    {
        public int fullPathHash;
    }

    public partial class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private int playedState;

        /// <summary>Stand-in only: the Play, Rebind, recorder, playback and Update calls, by name.</summary>
        public readonly List<string> calls = new List<string>();

        public float playbackTime { get; set; }

        public float recorderStartTime { get; set; }

        public float recorderStopTime { get; set; }

        public void SetBool(string name, bool value) { parameters[name] = value; }

        public bool GetBool(string name) { return Get<bool>(name); }

        public void SetFloat(string name, float value) { parameters[name] = value; }

        public float GetFloat(string name) { return Get<float>(name); }

        public void SetInteger(string name, int value) { parameters[name] = value; }

        public int GetInteger(string name) { return Get<int>(name); }

        private T Get<T>(string name)
        {
            object value;
            return parameters.TryGetValue(name, out value) && value is T ? (T)value : default(T);
        }

        public void Play(int stateNameHash, int layer)
        {
            playedState = stateNameHash;
            calls.Add("Play");
        }

        /// <summary>Its fullPathHash is the state last played.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { fullPathHash = playedState };
        }

        public void Rebind() { calls.Add("Rebind"); }

        public void StartPlayback() { calls.Add("StartPlayback"); }

        public void StopPlayback() { calls.Add("StopPlayback"); }

        public void StartRecording(int frameCount) { calls.Add("StartRecording"); }

        public void StopRecording() { calls.Add("StopRecording"); }

        public void Update(float deltaTime) { calls.Add("Update"); }
    }
}
