/*
 * Empty group type registered as a container named Global Group.
 */
using UnityEngine;

namespace Director
{
	[AddComponentMenu("")]
	[DirectorContainer("Global Group")]
	public class DirectorGlobalGroup : DirectorGroup
	{
	}
}
