/*
 * A singleton through which other code starts and stops CurvePath objects by id. Play writes actor
 * ids into the path's target agents, stores the execute id, starts the path and activates its
 * object. Stop, called from CurvePath.Stop, disables and hides the object, then reports the id
 * through a StopPath method bound by reflection on first use and cached.
 */
using System;
using UnityEngine;
using CoreFoundation.Helpers;
using System.Reflection;
namespace DirectorLibrary
{
	public class PathManager
	{
		private delegate void ExcuteFunc(int id);
		public static PathManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new PathManager();
				}
				return instance;
			}
		}
		private static PathManager instance;
		private PathManager()
		{

		}

		private ExcuteFunc StopFunc = null;
		/// <summary>
		/// Binds the public instance StopPath(int) of the proxy type's static Instance; the lookup
		/// results are used unchecked, so the type, property and method must all exist.
		/// </summary>
		void GetStopPathFunc()
		{
			var type = ReflectHelper.GetType("GameWorld.Luas.Proxies.PathProxy");
			var instanceProperty = type.GetProperty("Instance");
			var proxy = instanceProperty.GetValue(null, null);
			var method = type.GetMethod("StopPath", BindingFlags.Instance | BindingFlags.Public);
			StopFunc = Delegate.CreateDelegate(typeof(ExcuteFunc), proxy, method) as ExcuteFunc;
		}
		
		public bool Play(GameObject path, int targetGid, int lookAtGid, int executeId)
		{
			var pathProcesser = path.GetComponent<CurvePath> ();
			if (pathProcesser == null)
			{
				return false;
			}
			
			// A nonzero id is written into the agent's first parameter only when its finder's type
			// name matches finder; an id of 0 keeps the configured value.
			if (targetGid != 0 && pathProcesser.MoveObject.HasFinder && pathProcesser.MoveObject.Finder.GetType().Name == finder) 
			{				
				pathProcesser.MoveObject.Parameters[0].IntValue = targetGid;
			}
			if (lookAtGid != 0 && pathProcesser.DefaultLookTarget.HasFinder && pathProcesser.DefaultLookTarget.Finder.GetType().Name == finder) 
			{
				pathProcesser.DefaultLookTarget.Parameters[0].IntValue = lookAtGid;
			}
			
			pathProcesser.ExecuteId = executeId;
			pathProcesser.Play();
			path.SetActive(true);
			pathProcesser.enabled = true;
			return true;
		}
		public void ResetPlay(GameObject path)
		{
			var pathProcesser = path.GetComponent<CurvePath> ();
			if (pathProcesser == null)
			{
				return;
			}
			// Play returns early while already playing, so this only restarts a stopped path.
			pathProcesser.Play();
		}
		public void Stop(int id, CurvePath path)
		{
			if (StopFunc == null)
			{
				GetStopPathFunc();
			}
			path.enabled = false;
			path.gameObject.SetActive(false);
			StopFunc(id);
		}

		private string finder = "UOAActorFinder";
	}
}
