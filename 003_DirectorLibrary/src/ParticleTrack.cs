/*
 * Empty track type for the global group that PlayParticle clips are placed on.
 */
using UnityEngine;
using Director;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorContainer("Particle Track", typeof(DirectorGlobalGroup))]
    [DirectorIcon("ParticleSystem Icon")]
    public class ParticleTrack : DirectorTrack
    {
    }
}
