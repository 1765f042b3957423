/*
 * A RectMask2D that keeps its clipped graphics from being culled. Awake reads the base class's
 * private m_ClipTargets set by reflection. After the base pass, PerformClipping turns cull off for
 * each MaskableGraphic in that set, so graphics fully outside the rectangle are still submitted
 * for rendering.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    [AddComponentMenu("UI/Rect Mask 2D Ex")]
    public class Rect2DMaskEx : RectMask2D
    {
        [System.NonSerialized]
        private HashSet<IClippable> m_ClipTargets;

        protected override void Awake()
        {
            base.Awake();
            var baseType = typeof(Rect2DMaskEx).BaseType;
            FieldInfo clipTargetsField = baseType.GetField("m_ClipTargets", BindingFlags.NonPublic | BindingFlags.Instance);
            m_ClipTargets = clipTargetsField.GetValue(this) as System.Collections.Generic.HashSet<IClippable>;

        }

        public override void PerformClipping()
        {
            base.PerformClipping();
            if (m_ClipTargets == null)
                return;
            foreach (var ct in m_ClipTargets)
            {
                var g = ct as MaskableGraphic;
                if (g != null)
                {
                    g.canvasRenderer.cull = false;
                }
            }
        }
    }
}
