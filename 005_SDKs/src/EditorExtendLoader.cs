/*
 * Holds an inspector-set array of root path strings, with no behaviour.
 */
using UnityEngine;

public class EditorExtendLoader : MonoBehaviour
{
	#region Fields
	[SerializeField]
	string[] rootPaths;
	#endregion Fields
}
