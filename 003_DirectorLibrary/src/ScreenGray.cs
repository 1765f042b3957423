/*
 * Timeline clip that drives the camera image effect found under a name string, in the same way as
 * CameraCentreBlur but with one scale curve. Entering, forward or reverse, calls Refresh(2, 1)
 * only when the effect exists and is enabled. Exit, reverse exit and stop call Refresh(2, -1) only
 * if that enter happened, tracked by isPlaying. Between them, each stay writes the scale value at
 * the clip's progress to index 1.
 */
using CoreFoundation;
using CoreFoundation.Managers;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [DirectorGraph("Effect/ScreenGray", typeof(DirectorGlobalTrack))]
    public class ScreenGray : DirectorClip
    {
        [SerializeField] private NSFloat scale = new NSFloat(0.01f);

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
                // Example: selfTime 1.5 in a 3 second clip reads the curve at 0.5.
                var val = scale.GetValue(selfTime / Duration);
                var im = GetImageEffect();
                im.Refresh(1, val);
            }
        }

        /// <summary>
        /// Cached after the first successful lookup; returns null and tries again later while
        /// CameraManager.Main is null.
        /// </summary>
        protected ImageEffect GetImageEffect()
        {
            if (this.imageEffectCahce == null)
            {
                if (CameraManager.Main == null)
                    return null;
                this.imageEffectCahce = CameraManager.Main.GetImageEffect("CameraGray");
            }

            return this.imageEffectCahce;
        }
    }
}
