/*
 * Keeps a pool of T instances made from a template and lends them out. Build fills the pool either
 * by copying the template a given number of times or by adopting the items of an array or list.
 * Spawn hands out the first free item and grows the pool by IncreaseMode when none is free,
 * Recycle and RecycleAll mark items free again, and DestroyAll tears everything down. Each step
 * calls the item's matching IPoolObject hook, if it has one, and then raises the matching event;
 * Recycler lets pool objects ask to be returned.
 */
using System;
using System.Collections.Generic;
using CoreFoundation.Helpers;
using UnityEngine;


namespace CoreFoundation {
    public class ObjectSpawner<T> where T : class {
        /// <summary>
        /// Compared against the SpawnerIncreaseMode values Add, Multiple and Recovery; any other
        /// value is read as the number of items to add when the pool is full.
        /// </summary>
        public int IncreaseMode { get; set; }
        /// <summary>
        /// Number of items not currently lent out: building and recycling raise it, and Spawn
        /// lowers it.
        /// </summary>
        public int ResidueCount { get; protected set; }
        public T Template { get; protected set; }
        public object UserData { get; set; }
        

        public event Action<T> Builded;
 
        public event Action<T> Spawned;
 
        public event Action<T> Recycled;

        public event Action<T> Destroying;

        /// <summary>
        /// Raised after each batch build, including a Rebuild that adds nothing.
        /// </summary>
        public event Action Completed;

        public int Capacity {
            get {
                if(itemPool == null) return 0;
                return itemPool.Count;
            }

            set {
                if(itemPool == null || Template == null) {
                    return;
                }

                // Only grows the pool: with 10 items, setting 6 does nothing and setting 15 builds
                // 5 more copies of the template. Ignored while no template is set.
                int newCapacity = Math.Max(0, value);
                int size = newCapacity - itemPool.Count;
                if(size <= 0) {
                    return;
                }
                Rebuild(newCapacity);
            }
        }

        /// <summary>
        /// Given to each IPoolObject when it is built; it routes back to RequestRecycle so the
        /// object can return itself to this pool.
        /// </summary>
        public SpawnerRecycler Recycler { get; set; }

        /// <summary>
        /// Size given to the last Build, used as the growth step in Add mode; -1 until Build runs.
        /// </summary>
        protected int originCount = -1;
        /// <summary>
        /// Slot where Recovery mode resumes its round-robin reclaim.
        /// </summary>
        protected int stopIndex = 0;
        protected List<PoolItem> itemPool = new List<PoolItem>();
        protected Func<T, T> builder = null;

        protected static readonly Type UObjectType = typeof(UnityEngine.Object);
        protected static readonly Type ComponentType = typeof(Component);
        protected static readonly Type GameObjectType = typeof(GameObject);
        protected static readonly Type PoolObjectType = typeof(IPoolObject);

        public ObjectSpawner() {
            builder = null;
            IncreaseMode = (int)SpawnerIncreaseMode.Add;
            Template = default(T);
            UserData = null;
            Recycler = new SpawnerRecycler(RequestRecycle);
        }

        public ObjectSpawner(Func<T, T> builder) : this() {
            this.builder = builder;
        }

        public ObjectSpawner(T template, int count) : this() {
            Build(template, count);
        }

        public ObjectSpawner(T template, T[] array) : this() {
            Build(template, array);
        }

        public ObjectSpawner(T template, List<T> collection) : this() {
            Build(template, collection);
        }

        /// <summary>
        /// Sets the template and makes count copies of it. A null template or a count of zero or
        /// less logs and returns false without touching the current pool.
        /// </summary>
        public bool Build(T template, int count) {
            if(template == null || count <= 0) {
                Log.Exception(new ArgumentNullException("template or count"));
                return false;
            }
            
            Template = template;
            originCount = count;
            // Starts a fresh list, so the pool no longer tracks items from any earlier Build.
            itemPool = new List<PoolItem>(originCount);
            ResidueCount = 0;
            stopIndex = 0;
            Rebuild(count);
            return true;
        }

        /// <summary>
        /// Adopts the array's own elements as pool items instead of copying the template. Null
        /// entries are skipped, and the template is kept only for later growth.
        /// </summary>
        public bool Build(T template, T[] array) {
            if(template == null || array == null || array.Length == 0) {
                Log.Exception(new ArgumentNullException("template or array"));
                return false;
            }

            Template = template;
            originCount = array.Length;
            itemPool = new List<PoolItem>(originCount);
            ResidueCount = 0;
            stopIndex = 0;
            for(int i = 0; i < array.Length; i++) {
                if(array[i] == null) {
                    continue;
                }

                PoolItem item = new PoolItem(array[i]);
                ResidueCount++;
                itemPool.Add(item);

                if(item.poolObject != null) {
                    item.poolObject.OnBuilded(Recycler);
                }

                if(Builded != null) {
                    Builded(item.itemObject);
                }
            }

            if(Completed != null) {
                Completed();
            }
            
            return true;
        }

        public bool Build(T template, List<T> collection) {
            if(template == null || collection == null || collection.Count == 0) {
                Log.Exception(new ArgumentNullException("template or collection"));
                return false;
            }

            Template = template;
            originCount = collection.Count;
            itemPool = new List<PoolItem>(collection.Count);
            ResidueCount = 0;
            stopIndex = 0;
            for(int i = 0; i < collection.Count; i++) {
                if(collection[i] == null) {
                    continue;
                }

                PoolItem item = new PoolItem(collection[i]);
                ResidueCount++;
                itemPool.Add(item);

                if(item.poolObject != null) {
                    item.poolObject.OnBuilded(Recycler);
                }

                if(Builded != null) {
                    Builded(item.itemObject);
                }
            }

            if(Completed != null) {
                Completed();
            }

            return true;
        }

        /// <summary>
        /// Returns the first free item in pool order and marks it used. When every item is taken,
        /// the pool grows or reclaims an item according to IncreaseMode, and Spawn calls itself
        /// again to hand one out.
        /// </summary>
        public virtual T Spawn() {
            // Returns default(T), which is null here, when no template is set (before Build or
            // after DestroyAll) or the pool is empty.
            if(Template == null || itemPool.Count == 0) {
                return default(T);
            }

            for(int i = 0; i < itemPool.Count; i++) {
                PoolItem item = itemPool[i];
                if(!item.used) {
                    ResidueCount--;
                    item.used = true;

                    if(item.poolObject != null) {
                        item.poolObject.OnSpawned();
                    }
                    if(Spawned != null) {
                        Spawned(item.itemObject);
                    }
                    return item.itemObject;
                }
            }

            // Add mode with an original count of 8 and 8 items rebuilds to 16; Multiple mode with
            // 12 items rebuilds to 24.
            if(IncreaseMode == (int)SpawnerIncreaseMode.Add) {
                Rebuild(Capacity + originCount);
            } else if(IncreaseMode == (int)SpawnerIncreaseMode.Multiple) {
                Rebuild(Capacity * 2);
            } else if(IncreaseMode == (int)SpawnerIncreaseMode.Recovery) {
                // Recycle returns true for any instance found in the pool, so this takes back the
                // slot at stopIndex.
                while(!Recycle(itemPool[stopIndex].itemObject)) {
                    stopIndex++;

                    if(stopIndex >= itemPool.Count) {
                        stopIndex = 0;
                    }
                }

                stopIndex++;
                if(stopIndex >= itemPool.Count) {
                    stopIndex = 0;
                }
            } else {
                // Custom step: with IncreaseMode 5 and 10 items, the pool is rebuilt to 15.
                Rebuild(Capacity + IncreaseMode);
            }

            return Spawn();
        }

        /// <summary>
        /// Matches by reference, since the generic != on a class-constrained T does not use Unity's
        /// overloaded operator. Returns true whenever the instance is in the pool, even if it was
        /// already free, and false if it is not one of this pool's items.
        /// </summary>
        public bool Recycle(T instance) {
            for(int i = 0; i < itemPool.Count; i++) {
                PoolItem item = itemPool[i];

                if(item.itemObject != instance) {
                    continue;
                }

                // An item that is already free causes no count change, hook or event, so recycling
                // it twice does nothing more.
                if(!item.used) {
                    return true;
                }
                ResidueCount++;
                item.used = false;

                if(item.poolObject != null) {
                    item.poolObject.OnRecycled();
                }
                if(Recycled != null) {
                    Recycled(item.itemObject);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Frees every lent item and runs the recycle hook and event for each; items that are
        /// already free are left untouched.
        /// </summary>
        public void RecycleAll() {
            for(int i = 0; i < itemPool.Count; i++) {
                PoolItem item = itemPool[i];
                if(!item.used) {
                    continue;
                }

                ResidueCount++;
                item.used = false;

                if(item.poolObject != null) {
                    item.poolObject.OnRecycled();
                }
                if(Recycled != null) {
                    Recycled(item.itemObject);
                }
            }
        }

        /// <summary>
        /// Recycles first, so lent items get their recycle hooks before their destroying hooks.
        /// Then destroys each item, empties the pool and, unless told not to, destroys the
        /// template. Afterwards the pool is empty, so Spawn returns default until the next Build.
        /// </summary>
        public virtual void DestroyAll(bool destroyTemplate = true) {
            if(itemPool.Count == 0) {
                return;
            }

            RecycleAll();

            for(int i = 0; i < itemPool.Count; i++) {
                PoolItem item = itemPool[i];
                
                if(item.itemObject != null) {
                    if(item.poolObject != null) {
                        item.poolObject.OnDestroying();
                    }

                    if(Destroying != null) {
                        Destroying(item.itemObject);
                    }

                    Destory(item.itemObject);
                }
            }

            if(itemPool != null) {
                itemPool.Clear();
                // Setting Capacity to 0 also releases the list's backing storage.
                itemPool.Capacity = 0;
            }
            if(destroyTemplate && Template != null) {
                Destory(Template);
                Template = null;
            }
            ResidueCount = 0;
        }

        /// <summary>
        /// Calls functor with each item and whether it is lent out, in pool order; returning true
        /// stops the walk early.
        /// </summary>
        public void Foreach(Func<T, bool, bool> functor) {
            if(itemPool == null) {
                return;
            }

            for(int i = 0; i < itemPool.Count; i++) {
                PoolItem item = itemPool[i];
                
                if(functor(item.itemObject, item.used)) {
                    break;
                }
            }
        }

        /// <summary>
        /// Appends template copies until the pool holds count items, so a count at or below the
        /// current size adds none. Completed fires either way.
        /// </summary>
        protected void Rebuild(int count) {
            for(int i = itemPool.Count; i < count; i++) {
                T instance = Instance(Template);
                PoolItem item = new PoolItem(instance);
                ResidueCount++;
                item.itemObject = instance;
                itemPool.Add(item);

                if(item.poolObject != null) {
                    item.poolObject.OnBuilded(Recycler);
                }
                if(Builded != null) {
                    Builded(item.itemObject);
                }
            }

            if(Completed != null) {
                Completed();
            }
        }

        /// <summary>
        /// Recycler target: casts back to T, so an IPoolObject that is not a T gives null and
        /// Recycle returns false.
        /// </summary>
        private bool RequestRecycle(IPoolObject poolObject) {
            return Recycle(poolObject as T);
        }

        private static T GenericBuilder(T template) {
            return ReflectHelper.Clone(template) as T;
        }

        /// <summary>
        /// Uses the template's own Clone when its runtime type implements IPoolObject, matched by
        /// interface name.
        /// </summary>
        private static T PoolObjectBuilder(T template) {
            Type type = template.GetType();
            if(type.GetInterface(PoolObjectType.Name) != null) {
                IPoolObject poolObject = template as IPoolObject;   
                return poolObject.Clone() as T;
            }
            return default(T);
        }

        /// <summary>
        /// For a Component template, instantiates its whole GameObject and returns the copy's
        /// component of the same type. For a GameObject, instantiates it directly. Other types give
        /// default.
        /// </summary>
        private static T UObjectBuilder(T template) {
            Type type = template.GetType();
            if(ReflectHelper.IsAssignableTo(type, ComponentType)) {
                Component com = template as Component;
                GameObject go = UnityEngine.Object.Instantiate(com.gameObject);
                return go.GetComponent(type) as T;
            }

            if(type == GameObjectType) {
                return UnityEngine.Object.Instantiate(template as GameObject) as T;
            }

            return default(T);
        }

        /// <summary>
        /// Tries the builders in this order: custom builder, IPoolObject.Clone, Unity Instantiate,
        /// then the reflection clone. Keeps the first non-null result; if all of them fail, it logs
        /// and returns null.
        /// </summary>
        private T Instance(T template) {
            if(template == null) {
                return default(T);
            }

            T retInstance = default(T);
            
            if(builder != null) {
                retInstance = builder(template);
            }

            if(retInstance == null) {
                retInstance = PoolObjectBuilder(template);
            }

            if(retInstance == null) {
                retInstance = UObjectBuilder(template);
            }

            if(retInstance == null) {
                retInstance = GenericBuilder(template);
            }

            if(retInstance == null) {
                Log.Exception(new Exception(template.GetType().Name + " type can not support by pool."));
            }
            
            return retInstance;
        }

        /// <summary>
        /// Destroys only Unity objects and takes the whole GameObject for a Component; plain C#
        /// objects are simply dropped.
        /// </summary>
        protected void Destory(T instance) {
            if(instance == null) {
                return;
            }

            UnityEngine.Object uObj = instance as UnityEngine.Object;
            if(uObj == null) {
                return;
            }

            Component uCom = uObj as Component;
            if(uCom == null) {
                UObjectHelper.Destroy(uObj);
            } else {
                UObjectHelper.Destroy(uCom.gameObject);
            }
        }

        /// <summary>
        /// Pool slot holding the item, whether it is lent out, and its IPoolObject view when the
        /// runtime type implements that interface, so hooks need no cast each time.
        /// </summary>
        protected class PoolItem {
            public bool used;
            public T itemObject;
            public IPoolObject poolObject;

            public PoolItem(T item) {
                used = false;
                itemObject = item;
                Type type = itemObject.GetType();
                if(ReflectHelper.IsAssignableTo(type, PoolObjectType)) {
                    poolObject = itemObject as IPoolObject;
                }
            }
        }
    }
}
