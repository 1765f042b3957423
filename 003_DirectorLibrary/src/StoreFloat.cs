/*
 * Binds the time-scaled store clip to float, sampling a float value by clip progress.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store Float", typeof(DirectorGlobalTrack))]
    public class StoreFloat : StoreVariableClip<NSFloat, float>
    {

    }
}
