/*
 * Reseeds UnityEngine.Random with the rendered frame count when fired, so two triggers in one
 * frame produce the same seed.
 */
using System;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Misc/Random Seed", typeof(DirectorGlobalTrack))]
    public class RandomSeed : DirectorAction
    {
        protected override void OnTrigger()
        {
            UnityEngine.Random.InitState(Time.renderedFrameCount);
        }
    }
}
