/*
 * Passes each lifecycle call from its owner on to the DirectorContainer components on its direct
 * child transforms. Setup-style calls (initialize, play, refresh, tick, resume and condition
 * changes) run the group's own base step first and then the children. Teardown-style calls
 * (shutdown, stop, pause and bake) run the children first and then the base step. Once optimized,
 * the child list is cached and no longer follows changes in the hierarchy.
 */
namespace Director
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    [DirectorIcon("Director_Icon_Default")]
    public abstract class DirectorGroup : DirectorContainer
    {
        /// <summary>
        /// Filled by OnOptimize and returned by Children once Optimized is set; it is null before
        /// that.
        /// </summary>
        private DirectorContainer[] childrenCache = null;

        public DirectorContainer[] Children
        {
            get
            {
                //Try to use the cache.
                if (Optimized)
                {
                    return childrenCache;
                }

                return GetChildren();
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            var children = Children;
            for (int i = 0; i < children.Length; ++i)
            {
                children[i].Initialize(player, this);
            }
        }

        protected override void OnShutdown()
        {
            var children = Children;
            for (int i = 0; i < children.Length; ++i)
            {
                children[i].Shutdown();
            }
            base.OnShutdown();
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            var children = Children;
            for (int i = 0; i < children.Length; ++i)
            {
                children[i].Play();
            }
        }

        protected override void OnStop()
        {
            var children = Children;
            for (int i = 0; i < children.Length; ++i)
            {
                children[i].Stop();
            }
            base.OnStop();
        }

        protected override void OnRefresh()
        {
            base.OnRefresh();
            var children = Children;
            for (int i = 0; i < children.Length; ++i)
            {
                children[i].Refresh();
            }
        }

        protected override void OnTick(float playbackTime)
        {
            base.OnTick(playbackTime);
            var children = Children;
            for (int i = 0; i < children.Length; ++i)
            {
                children[i].Tick(playbackTime);
            }
        }

        protected override void OnPause()
        {
            var children = Children;
            for (int i = 0; i < children.Length; ++i)
            {
                children[i].Pause();
            }
            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            var children = Children;
            for (int i = 0; i < children.Length; ++i)
            {
                children[i].Resume();
            }
        }

        protected override void OnOptimize()
        {
            // A second call returns at once, so children are optimized only once and the cache is
            // not rebuilt.
            if (Optimized)
            {
                return;
            }

            // Filled before the loop, so the children optimized here are the same ones the cache
            // will return.
            childrenCache = GetChildren();
          
            var children = Children;
            for (int i = 0; i < children.Length; ++i)
            {
                children[i].Optimize();
            }

            base.OnOptimize();
        }

        protected override void OnBake()
        {
            var children = Children;
            for (int i = 0; i < children.Length; ++i)
            {
                children[i].Bake();
            }
            base.OnBake();
        }

        protected override void OnConditionChanged(bool activated)
        {
            base.OnConditionChanged(activated);
            var children = Children;
            for (int i = 0; i < children.Length; ++i)
            {
                // Children hear of the change through OnParentConditionChanged, not through their
                // own condition handler.
                children[i].OnParentConditionChanged(activated);
            }
        }

        /// <summary>
        /// The group adds no graph itself. The list grows only through the children, depth first in
        /// hierarchy order.
        /// </summary>
        internal override void GetGraphList(List<DirectorGraph> graphList)
        {
            var children = Children;
            for (int i = 0; i < children.Length; ++i)
            {
                children[i].GetGraphList(graphList);
            }
        }

        /// <summary>
        /// Only direct children are scanned, and a child transform without a DirectorContainer is
        /// skipped. Deeper objects are reached only when a child group scans its own children.
        /// </summary>
        private DirectorContainer[] GetChildren()
        {
            var list = new List<DirectorContainer>();
            for (int i = 0; i < base.transform.childCount; ++i)
            {
                var t = base.transform.GetChild(i);
                var dg = t.GetComponent<DirectorContainer>();
                if (dg == null)
                {
                    continue;
                }
                list.Add(dg);
            }
            return list.ToArray();
        }
    }
}
