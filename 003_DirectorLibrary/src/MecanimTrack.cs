/*
 * Drives the target's Animator from timeline time. Unoptimized, each tick sets the Animator's
 * playbackTime and advances it one step of 1/rateCount seconds. Baking instead records the
 * Animator: at each step from 0 it ticks every MecanimTrack in the parent group, dispatches player
 * events and updates, then switches the Animator to playback of that recording. A static list of
 * baked Animators, shared by every track, keeps another track on the same Animator from baking
 * again until a stop clears it. The static isBaking flag keeps ticks from moving playbackTime
 * while recording.
 */
using System;
using System.Collections.Generic;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [DirectorIcon("Animator Icon")]
    [DirectorContainer("Mecanim Track", typeof(DirectorActorGroup))]
    [DirectorCheckComponent(typeof(Animator), true)]
    [AddComponentMenu("")]
    public class MecanimTrack : DirectorTrack
    {
        /// <summary>
        /// Samples per second used for both tick steps and baking; 30 gives steps of about 0.033
        /// seconds.
        /// </summary>
        [SerializeField] private int rateCount = 30;
        
        private static List<Animator> bakeRecord = new List<Animator>();
        private static bool isBaking;

        protected override void OnTick(float playbackTime)
        {
            base.OnTick(playbackTime);

            if (Optimized || isBaking)
                return;

            var animator = GetAnimator();
            if (animator == null)
                return;
            animator.playbackTime = playbackTime;
            animator.Update(1f / this.rateCount);
        }

        protected override void OnStop()
        {
            if (bakeRecord != null)
            {
                // Nulling the shared list makes the next OnBake start a new one, so every Animator
                // can be baked again.
                bakeRecord = null;
            }

            if (Optimized)
                return;
            var animator = GetAnimator();
            if (animator == null)
                return;
            animator.playbackTime = 0f;
            animator.Update(1f / this.rateCount);
        }

        protected override void OnBake()
        {
            var animator = GetAnimator();
            if (animator == null)
                return;

            if (bakeRecord == null)
            {
                bakeRecord = new List<Animator>();
            }
            else
            {
                if (bakeRecord.Contains(animator))
                    return;
            }

            base.OnBake();

            var parent = this.Parent as DirectorGroup;
            var mecanimTracks = new List<MecanimTrack>();
            var children = parent.Children;
            
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i].GetType() == typeof(MecanimTrack))
                {
                    mecanimTracks.Add(children[i] as MecanimTrack);
                }
            }
            
            // Frames to record are duration times rate plus 2, truncated. For 4.5 seconds at 30
            // that is 137, the last at 136/30, about 4.53 seconds, so the recording reaches past
            // the end.
            var total = (int) (this.Player.Duration * this.rateCount + 2);
            isBaking = true;
            animator.StopPlayback();
            animator.Rebind();
            animator.recorderStartTime = 0f;
            animator.StartRecording(total);
            var delta = 1f / this.rateCount;
            
            for (int i = 0; i < total; i++)
            {
                var time = i * delta;
                for (int j = 0; j < mecanimTracks.Count; j++)
                {
                    // All Mecanim tracks of the group are ticked to this time, and events are
                    // dispatched, before the Animator step is recorded; the list check above keeps
                    // the siblings from repeating the bake.
                    mecanimTracks[j].Tick(time);
                }
                this.Player.DispatchEvents(true);
                animator.Update(delta);
            }

            isBaking = false;
            animator.recorderStopTime = this.Player.Duration;
            animator.StopRecording();

            animator.StartPlayback();

            // After recording, the children are ticked at time 0 and events dispatched with false,
            // bringing them back to time 0.
            UpdateChildGraphs(0f);
            this.Player.DispatchEvents(false);
            
            bakeRecord.Add(animator);
        }

        //把子Graph按照播放时间以及优先级进行排序
        private int ChangeStateSort(MecanimEvent a, MecanimEvent b)
        {
            if (a == b)
            {
                return 0;
            }

            var state = 0;

            if (Mathf.Approximately(a.Firetime, b.Firetime))
            {
                state = 0;
            }
            else
            {
                if (a.Firetime > b.Firetime)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }

            if (state == 0)
            {
                return b.Priority.CompareTo(a.Priority);
            }

            return state;
        }
        
        private Animator GetAnimator()
        {
            if (Target == null)
                return null;
            return Target.GetComponent<Animator>();
        }

        private void UpdateChildGraphs(float playbackTime)
        {
            var children = this.Children;
            for (int i = 0; i < children.Length; i++)
            {
                children[i].Tick(playbackTime);
            }
        }
    }
}
