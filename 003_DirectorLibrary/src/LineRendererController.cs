/*
 * Keeps a two-point LineRenderer on the track's Target drawn between the origin and target
 * objects. The renderer is fetched once at initialize. Each stay resolves both ends, accepting
 * either a GameObject or a Transform, and writes their world positions. Restoring sets the
 * position count to zero.
 */
using UnityEngine;
using Director;
using CoreFoundation.Variables;

namespace DirectorLibrary
{
    [DirectorGraph("Renderer/Line Renderer Controller", typeof(DirectorActorTrack)), DirectorCheckComponent(typeof(LineRenderer), true)]
    public class LineRendererController : DirectorClip
    {
        private LineRenderer lineRenderer = null;

        [SerializeField]
        [DirectorRequiredField]
        [CustomNamedVariable(typeof(Transform))]
        private NObject origin = null;

        [SerializeField]
        [DirectorRequiredField]
        [CustomNamedVariable(typeof(Transform))]
        private NObject target = null;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Without a Target the renderer stays null and every stay returns early.
            if (Target == null)
            {
                lineRenderer = null;
            }
            else
            {
                lineRenderer = Target.GetComponent<LineRenderer>();
            }
        }

        protected override void OnRestoring()
        {
            base.OnRestoring();
            Reset();
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);

            Transform toXform = null;
            // Values of any other type leave the end null.
            if (target.Value is GameObject)
            {
                toXform = (target.Value as GameObject).transform;
            }
           else if (target.Value is Transform)
            {
                toXform = (target.Value as Transform);
            }

            Transform fromXform = null;
            if (origin.Value is GameObject)
            {
                fromXform = (origin.Value as GameObject).transform;
            }
            else if (origin.Value is Transform)
            {
                fromXform = (origin.Value as Transform);
            }

            // When any piece is missing the line keeps whatever positions it last had.
            if (lineRenderer == null || toXform == null || fromXform == null)
                return;

            lineRenderer.numPositions = 2;
            lineRenderer.SetPosition(0, fromXform.position);
            lineRenderer.SetPosition(1, toXform.position);
        }

        private void Reset()
        {
            if (lineRenderer != null)
            {
                // Zero positions draws nothing, which hides the line without disabling the
                // component.
                lineRenderer.numPositions = 0;
            }
        }
    }
}
