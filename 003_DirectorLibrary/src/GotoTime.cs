/*
 * Jumps the playing director to a set playback time when the action fires.
 */
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Player/Goto", typeof(DirectorGlobalTrack))]
    public class GotoTime : DirectorAction
    {
        [SerializeField]
        private NFloat playbackTime = new NFloat();

        private bool alreadyInvoked = false;

        protected override void OnTrigger()
        {
            if (alreadyInvoked || !Player.IsPlaying)
            {
                return;
            }

            // The flag is raised only while Player.Goto runs, so a nested OnTrigger during that
            // call returns at once instead of jumping again.
            alreadyInvoked = true;
            Player.Goto(playbackTime.Value);
            alreadyInvoked = false;
        }
    }
}
