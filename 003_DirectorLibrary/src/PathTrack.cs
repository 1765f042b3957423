/*
 * An empty track type with no members of its own; PathClip's DirectorGraph attribute refers to it.
 */
using Director;
using UnityEngine;
using System.IO;
using DirectorLibrary;

namespace DirectorLibrary
{
	[AddComponentMenu("")]
	[DirectorIcon("NavMeshData Icon")]
	[DirectorContainer("Path Track", typeof(DirectorGlobalGroup))]
	public class PathTrack : DirectorTrack
	{
	}
}
