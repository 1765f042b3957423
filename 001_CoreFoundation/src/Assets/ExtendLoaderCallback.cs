using System;
using UnityEngine;
using CoreFoundation;
using CoreFoundation.Helpers;

namespace CoreFoundation.Assets
{
	/// <summary>
	/// Extend Loader Callback.
	/// </summary>
	public delegate UnityEngine.Object ExtendLoaderCallback(string name, Type type);	
}
