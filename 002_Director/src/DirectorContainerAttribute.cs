/*
 * Class attribute holding a display name and the group types listed with it; with no types, Groups
 * is an empty array.
 */
using System;

namespace Director
{
	[AttributeUsage(AttributeTargets.Class)]
	public class DirectorContainerAttribute : Attribute
	{
		public string Name { get; private set; }
		public Type[] Groups { get; private set; }

		public DirectorContainerAttribute(string name, params Type[] groups)
		{
			Name = name;
			Groups = groups;
		}

		public DirectorContainerAttribute(params Type[] groups)
		{
			Name = string.Empty;
			Groups = groups;
		}
	}
}
