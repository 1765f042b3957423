/*
 * Class attribute recording an icon name string, fixed at construction.
 */
using System;

namespace Director
{
	[AttributeUsage(AttributeTargets.Class)]
	public class DirectorIconAttribute : Attribute
	{
		public string Name { get; private set; }

		public DirectorIconAttribute(string name)
		{
			Name = name;
		}
	}
}
