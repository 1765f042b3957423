/*
 * Binds the time-scaled store clip to Color, sampling a colour value by clip progress.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using UnityEngine;
using Director;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store Color", typeof(DirectorGlobalTrack))]
    public class StoreColor : StoreVariableClip<NSColor, Color>
    {

    }
}
