/*
 * Class attribute holding a graph name, the track types listed with it and an optional picker
 * Type. Name is empty and Picker null unless a constructor that takes them is used.
 */
using System;

namespace Director
{
	[AttributeUsage(AttributeTargets.Class)]
	public class DirectorGraphAttribute : Attribute
	{
		public string Name { get; private set; }
		public Type[] Tracks { get; private set; }
		public Type Picker { get; private set; }

		public DirectorGraphAttribute(params Type[] tracks)
		{
			Name = string.Empty;
			Tracks = tracks;
		}

		public DirectorGraphAttribute(string name, params Type[] tracks)
		{
			Name = name;
			Tracks = tracks;
		}

		public DirectorGraphAttribute(Type picker, string name, params Type[] tracks)
		{
			Picker = picker;
			Name = name;
			Tracks = tracks;
		}
	}
}
