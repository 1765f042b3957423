/*
 * Swaps a renderer onto a private copy of its shared material for the clip's span, then puts the
 * original back. Enter records the shared material, creates the copy once, re-syncs its shader and
 * properties from the original, and assigns it. Each stay applies propertyDatas to the copy
 * through SetProperty. Exit, reverse exit and shutdown call Reset, which restores the original
 * only if the renderer still uses the copy. When saveData is set, Reset first copies the copy's
 * properties back into the original. OnDestroy destroys the copy.
 */
using System;
using UnityEngine;
using Director;
using CoreFoundation.Helpers;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Renderer/Material Change", typeof(DirectorActorTrack))]
    [ExecuteInEditMode]
    public partial class MaterialChange : DirectorClip
    {
        public enum RenderMode
        {
            Opaque = 0,
            Cutout = 1,
            Transparent = 2,
            Cutom = 3
        }

        /// <summary>
        /// When true, values changed on the copy are written into the original shared material, so
        /// every renderer sharing it sees them.
        /// </summary>
        [SerializeField]
        private bool saveData = true;

        [SerializeField]
        [HideInInspector]
        private MaterialModifier.PropertyData[] propertyDatas = new MaterialModifier.PropertyData[0];

        private Renderer rendererCache;

        Material oldMat;
        Material curMat;

        protected override void OnRefresh()
        {
            rendererCache = GetRenderer();
            base.OnRefresh();
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);

            // Nothing is applied until an enter has recorded both materials.
            if (oldMat != null && curMat != null)
            {
                for(int i = 0; i < propertyDatas.Length; ++i)
                {
                    SetProperty(propertyDatas[i], curMat);
                }
            }
        }

        protected override void OnEnter()
        {
            base.OnEnter();
            Renderer rend = GetRenderer();
            if (rend != null)
            {
                oldMat = rend.sharedMaterial;

                if (oldMat != null)
                {
                    // The copy is created once and reused across later enters.
                    if (curMat == null)
                    {
                        curMat = UnityEngine.Object.Instantiate(oldMat);
                    }

                    curMat.shader = oldMat.shader;
                    // Re-synced on every enter so each play starts from the original's current
                    // values.
                    curMat.CopyPropertiesFromMaterial(oldMat);
                }

                rend.material = curMat;
            }
        }

        protected override void OnExit()
        {
            Reset();
            base.OnExit();
        }

        protected override void OnReverseExit()
        {
            Reset();
            base.OnReverseExit();
        }

        protected override void OnShutdown()
        {
            Reset();
            base.OnShutdown();
        }

        protected Renderer GetRenderer()
        {
            if (Optimized && !InRefreshing)
            {
                return rendererCache;
            }

            if (Target == null)
                return null;

            return Target.GetComponent<Renderer>();
        }

        private void Reset()
        {
            Renderer rend = GetRenderer();
            // If something else has assigned a different material since enter, it is left alone.
            if (rend != null && rend.sharedMaterial == curMat)
            {
                if(oldMat != null && curMat != null)
                {
                    if(saveData)
                    {
                        oldMat.CopyPropertiesFromMaterial(curMat);
                    }
                }
                rend.sharedMaterial = oldMat;
            }
        }

        void OnDestroy()
        {
            if(curMat != null)
            {
                // The copy is owned by this component, so it is destroyed with it.
                UObjectHelper.Destroy(curMat);
                curMat = null;
            }
        }
    }
}
