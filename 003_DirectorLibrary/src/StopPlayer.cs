/*
 * Stops Player when triggered and keeps no state of its own to restore.
 */
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Player/Stop", typeof(DirectorGlobalTrack))]
    public class StopPlayer : DirectorAction
    {
        protected override void OnTrigger()
        {
            Player.Stop();
        }
    }
}
