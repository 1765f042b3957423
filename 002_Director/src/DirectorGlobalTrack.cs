/*
 * Empty track type registered as a container named Global Track under DirectorGlobalGroup.
 */
using UnityEngine;

namespace Director
{
	[AddComponentMenu("")]
	[DirectorIcon("NetworkView Icon")]
	[DirectorContainer("Global Track", typeof(DirectorGlobalGroup))]
	public class DirectorGlobalTrack : DirectorTrack
	{
	}
}
