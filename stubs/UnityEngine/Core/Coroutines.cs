// Stand-in for the Unity engine's coroutine types (UnityEngine): YieldInstruction, Coroutine, WaitForSeconds,
// CustomYieldInstruction and AsyncOperation. The stand-in's player loop resumes each coroutine once a frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waiting;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.root = routine;
            this.stack.Push(routine);
        }

        /// <summary>Runs the routine until its next wait; false once it has ended.</summary>
        internal bool Step()
        {
            while (!this.finished)
            {
                if (this.waiting != null)
                {
                    if (!IsDone(this.waiting))
                    {
                        return true;
                    }

                    this.waiting = null;
                }

                if (this.stack.Count == 0)
                {
                    return false;
                }

                IEnumerator top = this.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    EngineLoop.Report(e);
                    return false;
                }

                if (this.finished)
                {
                    return false;
                }

                if (!moved)
                {
                    this.stack.Pop();
                    continue;
                }

                object current = top.Current;
                if (current is IEnumerator)
                {
                    this.stack.Push((IEnumerator)current);
                    continue;
                }

                this.waiting = current is WaitForSeconds
                    ? (object)new WaitForSeconds(((WaitForSeconds)current).seconds) { until = Time.time + ((WaitForSeconds)current).seconds }
                    : current ?? NextFrame.Instance;
                return true;
            }

            return false;
        }

        private static bool IsDone(object waiting)
        {
            if (waiting == NextFrame.Instance)
            {
                return true;
            }

            if (waiting is WaitForSeconds)
            {
                return Time.time >= ((WaitForSeconds)waiting).until;
            }

            if (waiting is AsyncOperation)
            {
                return ((AsyncOperation)waiting).isDone;
            }

            if (waiting is Coroutine)
            {
                return ((Coroutine)waiting).finished;
            }

            return true;
        }

        private sealed class NextFrame
        {
            public static readonly NextFrame Instance = new NextFrame();
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>A yield instruction that keeps the coroutine waiting while keepWaiting is true.</summary>
    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return this.keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>Work that the engine finishes over frames; the stand-in finishes it when Complete is called.</summary>
    public partial class AsyncOperation : YieldInstruction
    {
        private float progressValue;

        public bool isDone { get; private set; }

        public float progress
        {
            get { return this.isDone ? 1f : this.progressValue; }
            internal set { this.progressValue = value; }
        }

        /// <summary>
        /// The stub stores this value but never reads it, so it has no effect, while in Unity it
        /// sets the order in which queued async operations run.
        /// </summary>
        public int priority { get; set; }

        internal void Complete()
        {
            this.isDone = true;
        }
    }
}
