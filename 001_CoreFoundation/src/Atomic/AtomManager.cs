/*
 * Static registry that ticks each registered Atom once per Update call; adding an atom that is
 * already registered does nothing.
 */
using System.Collections.Generic;

namespace CoreFoundation.Atomic
{
	public static class AtomManager
	{
		private static List<Atom> atomList = new List<Atom>();
		private static List<Atom> tempList = new List<Atom>();

		public static void Add(Atom atom)
		{
			if (atomList.Contains(atom))
				return;
			atomList.Add(atom);
		}

		public static void Remove(Atom atom)
		{
			atomList.Remove(atom);
		}

		public static void Clear()
		{
			atomList.Clear();
		}

		internal static void Update()
		{
			// Walking a copy lets an atom's Update add or remove atoms without changing the list
			// being iterated; such changes take effect on the next call.
			tempList.Clear();
			tempList.AddRange(atomList);
			var count = tempList.Count;
			for (int i = 0; i < count; i++)
			{
				tempList[i].Update();
			}
		}
	}
}
