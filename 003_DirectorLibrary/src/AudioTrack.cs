/*
 * Declares an empty audio track for global groups; PlayAudio actions attach to it through their
 * attribute.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [DirectorIcon("AudioClip Icon")]
    [DirectorContainer("Audio Track", typeof(DirectorGlobalGroup))]
    [AddComponentMenu("")]
    public class AudioTrack : DirectorTrack
    {
        
    }
}
