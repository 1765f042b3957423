/*
 * Class attribute recording one Type, fixed at construction.
 */
using System;

namespace Director
{
	[AttributeUsage(AttributeTargets.Class)]
	public class DirectorGraphAssetAttribute : Attribute
	{
		public Type Type { get; private set; }

		public DirectorGraphAssetAttribute(Type type)
		{
			Type = type;
		}
	}
}
