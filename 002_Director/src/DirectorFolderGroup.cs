/*
 * Empty group type registered as a container named Folder Group.
 */
using UnityEngine;

namespace Director
{
	[AddComponentMenu("")]
	[DirectorContainer("Folder Group")]
	public class DirectorFolderGroup : DirectorGroup
	{
	}
}
