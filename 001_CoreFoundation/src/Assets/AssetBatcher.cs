/*
 * Batches named asset requests into one load that reports combined progress and a single
 * completion. Request hands back one placeholder AssetProxyHandle per distinct asset id and queues
 * the id in standbyList. Begin starts a coroutine that takes queued ids in request order, calls
 * AssetManager.LoadAsync while keeping at most concurrentCount loads running, and points each
 * placeholder at the real handle. handleMap holds every asset not yet loaded and OnAssetLoaded
 * removes finished ones, so map size minus queue size is the number in flight. When both are empty
 * the batch state is cleared and the BatchHandle returned by Begin is completed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Object = UnityEngine.Object;

namespace CoreFoundation.Assets
{
    public class AssetBatcher
    {
        /// <summary>
        /// Placeholder handed out before loading starts: until SetProxy runs it reports the
        /// requested name and type, a null asset, zero progress and not completed, and afterwards
        /// it forwards every property to the real handle.
        /// </summary>
        private class AssetProxyHandle : AssetHandle
        {
            public override string Name
            {
                get { return proxy == null ? base.Name : proxy.Name; }
            }
            public override Type Type
            {
                get { return proxy == null ? base.Type : proxy.Type; }
            }
            public override Object Asset
            {
                get { return proxy == null ? null : proxy.Asset; }
            }
            public override float Progress
            {
                get { return proxy == null ? 0f : proxy.Progress; }
            }
            public override bool IsCompleted
            {
                get { return proxy == null ? false : proxy.IsCompleted; }
            }

            private AssetHandle proxy = null;

            public AssetProxyHandle(string name) : base(name)
            {
            }

            public AssetProxyHandle(string name, Type type) : base(name,type)
            {
            }

            /// <summary>
            /// proxy is assigned only after Depend and Listen, so the getters keep returning
            /// placeholder values until the link to the real handle is registered.
            /// </summary>
            public void SetProxy(AssetHandle proxy)
            {
                if (!CheckCompleted())
                {
                    return;
                }

                Depend(proxy);
                proxy.Listen(this);

                this.proxy = proxy;
            }
        }

        /// <summary>
        /// Handle returned by Begin; its progress is computed live from the batcher's collections
        /// rather than stored.
        /// </summary>
        private class BatchHandle : YieldHandle
        {
            public override float Progress
            {
                get { return batcher.GetProgress(); }
            }

            private AssetBatcher batcher = null;

            public BatchHandle(AssetBatcher batcher)
            {
                this.batcher = batcher;
            }

            /// <summary>
            /// The batcher interrupts its in-flight loads first, and only then does the handle's
            /// own interruption run.
            /// </summary>
            public override void Interrupt(bool fireCompletion)
            {
                // 之所以不调用Reset接口,是因为那样会重置Completion的UserDatas
                batcher.OnInterrupted(fireCompletion);
                base.Interrupt(fireCompletion);
            }
        }

        // Total 为这个批次拥有的资产总量，包括Pending，Handling等等阶段。
        private int totalCount = 0;

        // 用以顺序加载的列表，保证添加的顺序就是加载时的顺序
        // 用户的代码逻辑一定会依赖这种顺序性
        private List<int> standbyList = new List<int>();

        // Batcher管理的资产句柄
        private Dictionary<int, AssetProxyHandle> handleMap =
            new Dictionary<int, AssetProxyHandle>();

        // Batcher本身拥有一个让使用者可以监听加载结束事件的资产句柄
        private BatchHandle batchHandle = null;

        // 并发加载的最大数量
        private int concurrentCount;

        // 是否所有资产都加载完成, 等价与 1f == Progress
        public bool IsCompleted
        {
            get { return batchHandle == null ? true : batchHandle.IsCompleted; }
        }

        public AssetBatcher()
        {
            // No limit, so every queued asset is started in one pass of the load loop.
            concurrentCount = int.MaxValue;
        }

        public AssetBatcher(int concurrentCount)
        {
            // Values below 1 are raised to 1, e.g. 0 or -3 gives one load at a time.
            this.concurrentCount = Mathf.Max(1, concurrentCount);
        }

        public AssetHandle Request(string name)
        {
            return Request(name, null);
        }

        public AssetHandle Request<T>(string name) where T : Object
        {
            return Request(name, typeof(T));
        }

        public AssetHandle Request(string name, Type type)
        {
            int id = AssetManager.AssetId(name);
            AssetProxyHandle handle = null;
            // A repeated request for the same id returns the existing handle and leaves totalCount
            // unchanged; the type from the first request is kept.
            if (!handleMap.TryGetValue(id, out handle))
            {
                totalCount++;
                handle = new AssetProxyHandle(name, type);
                handleMap.Add(id, handle);
                standbyList.Add(id);
            }
            return handle;
        }

        public bool Cancel(string name)
        {
            int id = AssetManager.AssetId(name);
            AssetProxyHandle handle = null;
            if (!handleMap.TryGetValue(id, out handle))
            {
                // 不存在这个资产
                return false;
            }

            // Lowering totalCount keeps the denominator in GetProgress matching the assets still
            // tracked.
            totalCount--;
            standbyList.Remove(id);
            handleMap.Remove(id);
            // 存在这个资产，考虑到语义这里需要中断它。
            handle.Interrupt(false);

            return true;
        }

        public void Reset()
        {
            totalCount = 0;
            standbyList.Clear();
            var enumerator = handleMap.GetEnumerator();
            while (enumerator.MoveNext())
            {
                enumerator.Current.Value.Interrupt(false);
            }
            handleMap.Clear();
            if (batchHandle != null)
            {
                batchHandle.Interrupt(false);
                batchHandle = null;
            }
        }

        public YieldHandle Begin()
        {
            // Only one batch runs at a time: calling Begin again while it runs returns the same
            // handle, and after completion batchHandle is null so a new batch starts.
            if (batchHandle == null)
            {
                batchHandle = new BatchHandle(this);
                Coroutine coroutine = App.StartCoroutine(LoadAssetImpl);
                batchHandle.Depend(coroutine);
            }

            return batchHandle;
        }

        private IEnumerator LoadAssetImpl()
        {
            // Yielding once when nothing is queued lets requests made right after Begin join this
            // batch; if the queue is still empty the batch completes without loading anything.
            if (standbyList.Count == 0)
                yield return null;

            if (standbyList.Count != 0)
            {
                while (standbyList.Count != 0 || GetLoadingCount() != 0)
                {
                    // Example with five requests and concurrentCount 2: after two starts the map
                    // holds 5 and the queue 3, so 2 are loading and the loop yields; once one
                    // finishes the map drops to 4, loading falls to 1 and the next id starts.
                    if (standbyList.Count == 0 || GetLoadingCount() >= concurrentCount)
                    {
                        yield return null;
                        continue;
                    }

                    int id = standbyList[0];
                    // Taking the id off the queue before loading makes GetLoadingCount count it as
                    // in flight.
                    standbyList.RemoveAt(0);

                    AssetProxyHandle proxyHandle = handleMap[id];

                    AssetHandle assetHandle = AssetManager.LoadAsync(
                        proxyHandle.Name, proxyHandle.Type);
                    // The id travels as user data so OnAssetLoaded can find the map entry to drop.
                    assetHandle.Listen<AssetHandle>(OnAssetLoaded, id);

                    proxyHandle.SetProxy(assetHandle);
                }
            }

            totalCount = 0;
            handleMap.Clear();

            // batchHandle is cleared before Complete, so code run by Complete sees IsCompleted as
            // true, and a call to Begin there starts a new batch instead of returning the finished
            // handle.
            BatchHandle tempHandle = batchHandle;
            batchHandle = null;

            tempHandle.Complete();
        }

        private void OnAssetLoaded(AssetHandle handle, object[] userDatas)
        {
            // Removing the entry lowers GetLoadingCount, which frees a slot for the load loop, and
            // counts the asset as loaded in GetProgress.
            handleMap.Remove((int)userDatas[0]);
        }

        private int GetLoadingCount()
        {
            // handleMap holds only queued and loading assets, so the difference is the number in
            // flight.
            return handleMap.Count - standbyList.Count;
        }

        // 获取当前的加载进度
        private float GetProgress()
        {
            if (IsCompleted)
                return 1f;

            // 计算批次的加载进度
            float hasLoaded = totalCount - handleMap.Count;
            // Entries gone from handleMap count as fully loaded, and each remaining entry adds its
            // own progress, which is 0 while still queued. Example: totalCount 4, one entry queued
            // and one at 0.5 gives 2 × 0.25 + 0 + 0.5 × 0.25 = 0.625.
            float unit = 1.0f / totalCount;
            float fraction = hasLoaded * unit;

            var enumerator = handleMap.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // 加载中的资产要计算各自的加载进度
                fraction += enumerator.Current.Value.Progress * unit;
            }

            return fraction;
        }

        private void OnInterrupted(bool fireCompletion)
        {
            // Keys are collected first because removing from handleMap while enumerating it would
            // invalidate the enumerator; only loading entries are interrupted and removed, and
            // queued ones stay in both collections.
            List<int> list = new List<int>();
            var enumerator = handleMap.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (!standbyList.Contains(enumerator.Current.Key))
                {
                    // 加载中的资产
                    list.Add(enumerator.Current.Key);
                }
            }

            for (int i = 0; i < list.Count; i++)
            {
                int id = list[i];
                handleMap[id].Interrupt(fireCompletion);
                handleMap.Remove(id);
            }
        }
    }
}
