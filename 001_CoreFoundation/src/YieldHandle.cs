/*
 * Base for awaitable operations: a Unity coroutine keeps waiting on it while IsCompleted is false.
 * Code can register completion callbacks, handles to complete in turn, and dependencies on other
 * handles or coroutines, and CheckCompleted refuses all of these once the handle is done. Complete
 * finishes the handle only when every dependent handle is already complete; it then calls
 * OnCompleted, the callbacks, and the listening handles' Complete with the same arguments.
 * Interrupt ends the handle early.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFoundation {

    /// <summary>
    /// 异步操作句柄
    /// </summary>
    public abstract class YieldHandle : CustomYieldInstruction {
        /// <summary>
        /// Holds one of the two callback forms, with user data for the second form; a default value
        /// with neither set only logs an error when invoked.
        /// </summary>
        struct CallbackInfo : ICallbackInfo {
            private Action<YieldHandle> simple;
            private Action<YieldHandle, object[]> callback;
            private object[] userDatas;

            public CallbackInfo(Action<YieldHandle> callback) {
                simple = callback;
                this.callback = null;
                this.userDatas = null;
            }

            public CallbackInfo(Action<YieldHandle, object[]> callback, object[] userDatas) {
                simple = null;
                this.callback = callback;
                this.userDatas = userDatas;
            }
            
            public void Invoke(YieldHandle handle) {
                if(simple != null) {
                    simple(handle);
                } else if (callback != null) {
                    callback(handle, userDatas);
                } else {
                    Log.Error("YieldHandle listener callback is null.");
                }
            }
        }

        /// <summary>
        /// Typed variant: the handle is passed through an as-cast, so a listener whose T does not
        /// match the actual handle type receives null.
        /// </summary>
        struct CallbackInfo<T> : ICallbackInfo where T : YieldHandle {
            private Action<T> simple;
            private Action<T, object[]> callback;
            private object[] userDatas;

            public CallbackInfo(Action<T> callback) {
                simple = callback;
                this.callback = null;
                userDatas = null;
            }

            public CallbackInfo(Action<T, object[]> callback, object[] userDatas) {
                simple = null;
                this.callback = callback;
                this.userDatas = userDatas;
            }

            public void Invoke(YieldHandle handle) {
                if(simple != null) {
                    simple(handle as T);
                } else if (callback != null) {
                    callback(handle as T, userDatas);
                } else {
                    Log.Error("YieldHandle listener callback is null.");
                }
            }
        }

        interface ICallbackInfo {
            void Invoke(YieldHandle handle);
        }


        private bool isCompleted = false;
        /// <summary>
        /// Keyed by the delegate itself, so registering an equal delegate (same method and target)
        /// finds the existing entry.
        /// </summary>
        private Dictionary<Delegate, ICallbackInfo> listenCallbackMap = new Dictionary<Delegate, ICallbackInfo>();
        private List<YieldHandle> listenHandleList = new List<YieldHandle>();
        /// <summary>
        /// Handles that must all be complete before Complete takes effect; they are also the basis
        /// of the default Progress.
        /// </summary>
        private List<YieldHandle> dependHandleList = new List<YieldHandle>();
        private List<Coroutine> dependCoroutineList = new List<Coroutine>();

        /// <summary>
        /// Mean of the dependent handles' progress: two handles at 0.5 and 1.0 give 0.75. With no
        /// dependencies the loop does not run and the result is 0.
        /// </summary>
        public virtual float Progress {
            get {
                float totalProgress = 0.0f;
                float eachProgress = 1.0f / dependHandleList.Count;

                // 存在其他句柄时#取所有句柄的平均进度
                for(int i = 0; i < dependHandleList.Count; ++i) {
                    totalProgress += dependHandleList[i].Progress * eachProgress;
                }

                return totalProgress;
            }
        }

        public virtual bool IsCompleted {
            get {
                return isCompleted;
            }
        }

        /// <summary>
        /// Sealed, so every subclass is awaited through its IsCompleted override.
        /// </summary>
        public sealed override bool keepWaiting {
            get {
                return !IsCompleted;
            }
        }

        public List<YieldHandle> DependHandleList {
            get { return dependHandleList; }
        }

        /// 监听完成回调
        public void Listen(Action<YieldHandle> callback) {
            if(!CheckCompleted()) {
                return ;
            }

            if(callback == null) {
                Log.Exception(new ArgumentNullException("callback"));
            }
            // 非覆盖性添加
            else if(!listenCallbackMap.ContainsKey(callback)) {
                listenCallbackMap.Add(callback, new CallbackInfo(callback));
            }
        }

        /// <summary>
        /// Same rules as the untyped form, except the listener receives the handle cast to T.
        /// </summary>
        public void Listen<T>(Action<T> callback) where T : YieldHandle {
            if(!CheckCompleted()) {
                return;
            }

            if(callback == null) {
                Log.Exception(new ArgumentNullException("callback"));
            } else if(!listenCallbackMap.ContainsKey(callback)) {
                listenCallbackMap.Add(callback, new CallbackInfo<T>(callback));
            }
        }   

        /// 监听完成回调#带参数
        public void Listen(Action<YieldHandle, object[]> callback, params object[] userDatas) {
            if(!CheckCompleted()) {
                return;
            }

            if(callback == null) {
                Log.Exception(new ArgumentNullException("callback"));
            }
            // 覆盖性添加
            else if(listenCallbackMap.ContainsKey(callback)) {
                listenCallbackMap[callback] = new CallbackInfo(callback, userDatas);
            } else {
                listenCallbackMap.Add(callback, new CallbackInfo(callback, userDatas));
            }
        }

        public void Listen<T>(Action<T, object[]> callback, params object[] userDatas) where T : YieldHandle {
            if(!CheckCompleted()) {
                return;
            }

            if(callback == null) {
                Log.Exception(new ArgumentNullException("callback"));
            } else if(listenCallbackMap.ContainsKey(callback)) {
                listenCallbackMap[callback] = new CallbackInfo<T>(callback, userDatas);
            } else {
                listenCallbackMap.Add(callback, new CallbackInfo<T>(callback, userDatas));
            }
        }

        /// 监听完成句柄
        public void Listen(YieldHandle handle) {
            if(!CheckCompleted()) {
                return ;
            }

            if(handle == null) {
                Log.Exception(new ArgumentNullException("handle"));
            }
            // 非覆盖性添加
            else if(!listenHandleList.Contains(handle)) {
                // The chained handle's Complete runs after this handle's callbacks and receives
                // the same arguments.
                listenHandleList.Add(handle);
            }
        }

        /// 依赖其他协程#句柄的完成
        public void Depend(Coroutine coroutine) {
            if(!CheckCompleted()) {
                return;
            }

            if(coroutine == null) {
                Log.Exception(new ArgumentNullException("coroutine"));
            } else if(!dependCoroutineList.Contains(coroutine)) {
                // Coroutine dependencies do not hold up Complete; only Interrupt uses them, to
                // stop them.
                dependCoroutineList.Add(coroutine);
            }
        }

        /// <summary>
        /// Pairing this with handle.Listen(this) makes the dependency call Complete here again once
        /// it finishes.
        /// </summary>
        public void Depend(YieldHandle handle) {
            if(!CheckCompleted()) {
                return;
            }

            if(handle == null) {
                Log.Exception(new ArgumentNullException("handle"));
            } else if(!dependHandleList.Contains(handle)) {
                dependHandleList.Add(handle);
            }
        }

        /// <summary>
        /// Both Undepend overloads return false once the handle is completed, for null, or when the
        /// item was not registered.
        /// </summary>
        public bool Undepend(Coroutine coroutine) {
            if(!CheckCompleted()) {
                return false;
            }

            if(coroutine == null) {
                return false;
            }
            return dependCoroutineList.Remove(coroutine);
        }

        public bool Undepend(YieldHandle handle) {
            if(!CheckCompleted()) {
                return false;
            }

            if(handle == null) {
                return false;
            }
            return dependHandleList.Remove(handle);
        }

        /// <summary>
        /// 完成操作
        /// </summary>
        /// <param name="args">参数</param>
        public void Complete(params object[] args) {
            if(isCompleted) {
                Log.Warning("Repeat submit complete.");
                return ;
            }

            // 当所有句柄完成时#触发完成回调
            for(int i = 0; i < dependHandleList.Count; i++) {
                // Leaves the handle open while any dependency is unfinished, so Complete must be
                // called again later. The arguments from this call are not kept.
                if(!dependHandleList[i].IsCompleted) {
                    return ;
                }
            }

            isCompleted = true;
            OnCompleted(args); // 虚函数
            
            // 触发完成回调
            var enumerator = listenCallbackMap.GetEnumerator();
            while(enumerator.MoveNext()) {
                enumerator.Current.Value.Invoke(this);
            }

            // 触发句柄完成
            for(int i = 0; i < listenHandleList.Count; ++i) {
                listenHandleList[i].Complete(args);
            }

            // 清空回调
            listenCallbackMap.Clear();
        }

        /// <summary>
        /// 中断操作
        /// </summary>
        /// <param name="fireCompletion">是否调用完成回调</param>
        public virtual void Interrupt(bool fireCompletion) {
            if(!CheckCompleted()) {
                return;
            }

            // Stops coroutine dependencies first. If callbacks are fired, they run before the
            // dependent handles are interrupted, and an interrupt never completes the listening
            // handles.
            for(int i = 0; i < dependCoroutineList.Count; i++) {
                App.StopCoroutine(dependCoroutineList[i]);
            }

            if(fireCompletion) {
                var enumerator = listenCallbackMap.GetEnumerator();
                while(enumerator.MoveNext()) {
                    enumerator.Current.Value.Invoke(this);
                }
            }
            // 终止所有句柄#并且中断逻辑
            for(int i = 0; i < dependHandleList.Count; ++i) {
                YieldHandle handle = dependHandleList[i];
                if(!handle.IsCompleted) {
                    handle.Interrupt(fireCompletion);
                }
            }

            // 清空回调
            listenCallbackMap.Clear();
            // 清空依赖
            dependHandleList.Clear();

            // 标记完成
            isCompleted = true;
        }

        /// <summary>
        /// Drops every registered callback without running it.
        /// </summary>
        public void ClearListen() {
            listenCallbackMap.Clear();
        }

        /// <summary>
        /// Complete calls this after setting the flag and before any callback runs; Interrupt does
        /// not call it.
        /// </summary>
        protected virtual void OnCompleted(object[] args) { }

        /// <summary>
        /// Guard used by the mutators: it logs an error and returns false once IsCompleted is true.
        /// Subclasses that override IsCompleted decide when that happens.
        /// </summary>
        protected bool CheckCompleted() {
            if(IsCompleted) {
                Log.Error("The handle has been completed does not support operation.");
                return false;
            }
            return true;
        }
    }
}
