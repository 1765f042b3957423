/*
 * Plays a ParticleSystem for a clip on a ParticleTrack. In preview mode, the system is driven by
 * Simulate, so scrubbing the timeline shows its state at the clip's time. Otherwise it is started
 * with Play when the clip caches or is entered in reverse, and started again after the component
 * was disabled. Restoring stops the system and clears its particles.
 */
using UnityEngine;
using Director;
using CoreFoundation.Variables;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Particle/Play Particle", typeof(ParticleTrack))]
    public class PlayParticle : DirectorClip
    {
        [SerializeField, DirectorRequiredField]
        ParticleSystem particle = null;
        bool isPlay = false;

        public ParticleSystem Particle
        {
            get { return particle; }
            set { particle = value; }
        }

        protected override void OnCaching()
        {
            base.OnCaching();

            BeginPlay();
        }

        protected override void OnRestoring()
        {
            if (particle != null)
            {
                particle.Stop();
                particle.Clear();
            }

            base.OnRestoring();
        }

        protected override void OnReverseEnter()
        {
            base.OnReverseEnter();

            BeginPlay();
        }

        void OnDisable()
        {
            if (particle != null)
            {
                // Marks the system for a restart: the next OnStay outside preview calls Play if
                // the system is stopped.
                isPlay = true;
                particle.Stop();
            }
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);

            if (particle == null)
                return;

            if (Player.PreviewMode)
            {
                // Simulate restarts by default and runs up to selfTime, so each frame shows the
                // state at that exact time.
                particle.Simulate(selfTime);
            }
            else
            {
                if (isPlay)
                {
                    if (particle.isStopped)
                    {
                        particle.Play();
                    }
                    isPlay = false;
                }
            }
        }

        void BeginPlay()
        {
            if (particle == null)
                return;

            if (Player.PreviewMode)
            {
                particle.Pause();
                // A fixed seed keeps repeated simulations identical while scrubbing.
                particle.useAutoRandomSeed = false;
                particle.Simulate(Duration);
            }
            else
            {
                particle.Play();
                isPlay = false;
            }
        }
    }
}
