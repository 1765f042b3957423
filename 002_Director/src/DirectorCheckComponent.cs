/*
 * Validation attribute for classes or fields, carrying a component Type and a CheckTarget flag;
 * the one-argument constructor leaves that flag false.
 */
using System;

namespace Director
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
	public class DirectorCheckComponent : DirectorFieldValidateAttribute
	{
		public Type Type { get; private set; }
		public bool CheckTarget { get; private set; }

		public DirectorCheckComponent(Type type)
		{
			Type = type;
		}

		public DirectorCheckComponent(Type type, bool checkTarget)
		{
			Type = type;
			CheckTarget = checkTarget;
		}
	}
}
