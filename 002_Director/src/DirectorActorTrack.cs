/*
 * Empty track type, registered as a container named Actor Track under DirectorActorGroup.
 */
using UnityEngine;

namespace Director
{
	[AddComponentMenu("")]
	[DirectorIcon("NavMeshAgent Icon")]
	[DirectorContainer("Actor Track", typeof(DirectorActorGroup))]
	public class DirectorActorTrack : DirectorTrack
	{
	}
}
