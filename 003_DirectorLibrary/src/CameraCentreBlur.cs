/*
 * Timeline clip that drives the camera image effect found under a name string, feeding it blur and
 * threshold curves while playback is inside the clip. Entering, forward or reverse, calls
 * Refresh(2, 1) only when the effect exists and is enabled. Exit, reverse exit and stop call
 * Refresh(2, -1). isPlaying pairs these calls, so the -1 call only follows this clip's own +1
 * call, and OnStay only writes values between them.
 */
using CoreFoundation;
using CoreFoundation.Managers;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [DirectorGraph("Effect/CameraCentreBlur", typeof(DirectorGlobalTrack))]
    public class CameraCentreBlur : DirectorClip
    {
        [SerializeField] private NSFloat blur = new NSFloat(0.01f);
        [SerializeField] private NSFloat threshold = new NSFloat(0f);

        private ImageEffect imageEffectCahce;
        private bool isPlaying = false;

        protected override void OnEnter()
        {
            base.OnEnter();
            var im = GetImageEffect();
            if (im != null && im.IsEnabled)
            {
                im.Refresh(2, 1);
                this.isPlaying = true;
            }
        }

        protected override void OnExit()
        {
            base.OnExit();
            if (this.isPlaying)
            {
                var im = GetImageEffect();
                im.Refresh(2, -1);
                this.isPlaying = false;
            }
        }

        /// <summary>
        /// Stop makes the same -1 call as exit, so stopping while inside the clip still balances
        /// the enter.
        /// </summary>
        protected override void OnStop()
        {
            if (this.isPlaying)
            {
                var im = GetImageEffect();
                im.Refresh(2, -1);
                this.isPlaying = false;
            }
            base.OnStop();
        }

        protected override void OnReverseEnter()
        {
            base.OnReverseEnter();
            var im = GetImageEffect();
            if (im != null && im.IsEnabled)
            {
                im.Refresh(2, 1);
                this.isPlaying = true;
            }
        }

        protected override void OnReverseExit()
        {
            base.OnReverseExit();
            if (this.isPlaying)
            {
                var im = GetImageEffect();
                im.Refresh(2, -1);
                this.isPlaying = false;
            }
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);
            if (this.isPlaying)
            {
                // Progress through the clip as a fraction, at which both curves are read. For
                // example, selfTime 0.5 in a 2 second clip gives 0.25.
                var per = selfTime / Duration;
                var im = GetImageEffect();
                im.Refresh(1, blur.GetValue(per));
                im.Refresh(3, threshold.GetValue(per));
            }
        }

        /// <summary>
        /// Caches the effect after the first lookup. While CameraManager.Main is null it returns
        /// null and tries again on the next call.
        /// </summary>
        protected ImageEffect GetImageEffect()
        {
            if (this.imageEffectCahce == null)
            {
                if (CameraManager.Main == null)
                    return null;
                this.imageEffectCahce = CameraManager.Main.GetImageEffect("CentreBlur");
            }

            return this.imageEffectCahce;
        }
    }
}
