/*
 * Pauses Player when triggered and keeps no state of its own to restore.
 */
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Player/Pause", typeof(DirectorGlobalTrack))]
    public class PausePlayer : DirectorAction
    {
        protected override void OnTrigger()
        {
            Player.Pause();
        }
    }
}
