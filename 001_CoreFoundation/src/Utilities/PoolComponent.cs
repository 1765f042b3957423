/*
 * MonoBehaviour that drives an ObjectSpawner<Transform> set up from serialized fields. Awake
 * subscribes to the spawner's callbacks, copies increaseMode and, if autoBuild is set, builds
 * count copies of template. Built and recycled instances go through UObjectHelper.SetActive(false)
 * and AttachChild onto this transform, and spawned ones through SetActive(true). Each step is then
 * forwarded to its UnityEvent so listeners can be wired in the inspector.
 */
using UnityEngine;
using CoreFoundation;
using CoreFoundation.Helpers;

namespace CoreFoundation.Utilities
{
	public class PoolComponent : MonoBehaviour
	{
		[System.Serializable]
		public class UPoolEvent : UnityEngine.Events.UnityEvent<Transform>
		{ }

		[SerializeField]
		bool autoBuild = true;
		[SerializeField]
		Transform template = null;
		[SerializeField]
		int count = 20;
		[SerializeField]
		int increaseMode = -1;

		public UPoolEvent Builded;
		public UPoolEvent Spawned;
		public UPoolEvent Recycled;
		public UnityEngine.Events.UnityEvent Completed;

		ObjectSpawner<Transform> spawner = new ObjectSpawner<Transform>();

		public int ResidueCount
		{
			get { return this.spawner.ResidueCount; }
		}

		public object UserData
		{
			get { return this.spawner.UserData; }
			set { this.spawner.UserData = value; }
		}

		public void Build()
		{
			this.spawner.Build(template, count);
		}

		public Transform Spawn()
		{
			return this.spawner.Spawn();
		}

		public bool Recycle(Transform instance)
		{
			return this.spawner.Recycle(instance);
		}

		public void RecycleAll()
		{
			this.spawner.RecycleAll();
		}

		public void DestroyAll()
		{
			this.spawner.DestroyAll(true);
		}

		/// <summary>
		/// Handlers are attached before Build, so instances made by autoBuild also pass through
		/// OnBuilded and raise Builded.
		/// </summary>
		void Awake()
		{
			this.spawner.Builded += OnBuilded;
			this.spawner.Spawned += OnSpawned;
			this.spawner.Recycled += OnRecycled;
			this.spawner.Completed += OnCompleted;
			this.spawner.IncreaseMode = increaseMode;
			if (autoBuild) this.Build();
		}

		void OnBuilded(Transform instance)
		{
			UObjectHelper.SetActive(instance, false);
			UObjectHelper.AttachChild(transform, instance);
			if (null != this.Builded)
				this.Builded.Invoke(instance);
		}

		void OnSpawned(Transform instance)
		{
			UObjectHelper.SetActive(instance, true);
			if (null != this.Spawned)
				this.Spawned.Invoke(instance);
		}

		void OnRecycled(Transform instance)
		{
			UObjectHelper.SetActive(instance, false);
			// Recycling repeats the build-time handling, so a returned instance is inactive and
			// attached to this transform again.
			UObjectHelper.AttachChild(transform, instance);
			if (null != this.Recycled)
				this.Recycled.Invoke(instance);
		}

		void OnCompleted()
		{
			if (null != this.Completed)
				this.Completed.Invoke();
		}
	}
}
