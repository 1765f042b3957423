/*
 * Class attribute recording one path string, fixed at construction.
 */
using System;

namespace Director
{
	[AttributeUsage(AttributeTargets.Class)]
	public class DirectorGraphPrefabAttribute : Attribute
	{
		public string Path { get; private set; }

		public DirectorGraphPrefabAttribute(string path)
		{
			Path = path;
		}
	}
}
