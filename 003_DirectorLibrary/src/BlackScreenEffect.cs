/*
 * Drives an image effect, looked up on the main camera under the key "SceneLightFiter", while this
 * clip plays. Entering forward or in reverse calls Refresh(2, 1) only when the effect exists and
 * is enabled, and sets isPlaying. Exit, reverse exit and stop call Refresh(2, -1) and clear the
 * flag. The flag pairs each +1 with exactly one -1, so a stop after an exit sends nothing more.
 * While the flag is set, each stay sends the sampled amount with Refresh(1, val).
 */
using Director;
using CoreFoundation.Variables;
using CoreFoundation.Managers;
using UnityEngine;
using CoreFoundation;

namespace DirectorLibrary
{
    [DirectorGraph("Effect/Black Screen", typeof(DirectorGlobalTrack))]
    public class BlackScreenEffect : DirectorClip
    {
        /// <summary>
        /// Sampled by normalized clip progress in OnStay, so its value is read against 0..1 rather
        /// than seconds.
        /// </summary>
        [SerializeField]
        private NSFloat amount = new NSFloat(0.5f);

        /// <summary>
        /// Once set, the lookup is never repeated. The exit paths call Refresh without a null check
        /// because isPlaying is only true after this cache was filled on enter.
        /// </summary>
        private ImageEffect imageEffectCahce;

        private bool isPlaying = false;

        protected override void OnEnter()
        {
            base.OnEnter();

            ImageEffect effect = GetImageEffect();
            if (effect != null && effect.IsEnabled)
            {
                effect.Refresh(2, 1.0f);
                isPlaying = true;
            }
        }

        protected override void OnExit()
        {
            base.OnExit();
            if(isPlaying)
            {
                ImageEffect effect = GetImageEffect();
                effect.Refresh(2, -1.0f);
                isPlaying = false;
            }
        }

        protected override void OnStop()
        {
            // The effect is undone before base.OnStop runs, so a clip stopped mid-play leaves no
            // +1 behind.
            if (isPlaying)
            {
                ImageEffect effect = GetImageEffect();
                effect.Refresh(2, -1.0f);
                isPlaying = false;
            }

            base.OnStop();
        }

        protected override void OnReverseEnter()
        {
            base.OnReverseEnter();
            ImageEffect effect = GetImageEffect();
            if (effect != null && effect.IsEnabled)
            {
                effect.Refresh(2, 1.0f);
                isPlaying = true;
            }
        }

        protected override void OnReverseExit()
        {
            base.OnReverseExit();
            if (isPlaying)
            {
                ImageEffect effect = GetImageEffect();
                effect.Refresh(2, -1.0f);
                isPlaying = false;
            }
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);
            if (isPlaying)
            {
                // For example, selfTime 1.5 in a clip of Duration 3 samples amount at 0.5.
                float val = amount.GetValue(selfTime / Duration);
                ImageEffect effect = GetImageEffect();
                // Per-frame amount, sampled at the clip's progress.
                effect.Refresh(1, val);
            }
        }

        protected ImageEffect GetImageEffect()
        {
            if (imageEffectCahce == null)
            {
                // Returns null without caching, so a later call retries once a main camera exists.
                if (CameraManager.Main == null)
                    return null;

                imageEffectCahce = CameraManager.Main.GetImageEffect("SceneLightFiter");
            }

            return imageEffectCahce;
        }

    }
}
