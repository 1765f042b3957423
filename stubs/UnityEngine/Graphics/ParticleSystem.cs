// Stand-in for the Unity engine's ParticleSystem (UnityEngine): keeps its play state and records the calls; no
// particles are made.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        /// <summary>Stand-in only: the Play, Pause, Stop, Clear and Simulate calls, by name.</summary>
        public readonly List<string> calls = new List<string>();

        public bool isPlaying { get; private set; }

        public bool isPaused { get; private set; }

        public bool isStopped
        {
            get { return !isPlaying && !isPaused; }
        }

        public bool useAutoRandomSeed { get; set; } = true;

        public void Play()
        {
            isPlaying = true;
            isPaused = false;
            calls.Add("Play");
        }

        public void Pause()
        {
            isPlaying = false;
            isPaused = true;
            calls.Add("Pause");
        }

        public void Stop()
        {
            isPlaying = false;
            isPaused = false;
            calls.Add("Stop");
        }

        public void Clear()
        {
            calls.Add("Clear");
        }

        /// <summary>Restarts and advances t seconds, then stays paused, as the engine does.</summary>
        public void Simulate(float t)
        {
            isPlaying = false;
            isPaused = true;
            calls.Add("Simulate");
        }
    }
}
