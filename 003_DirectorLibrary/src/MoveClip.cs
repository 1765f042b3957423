/*
 * Moves the actor's position over a clip in either local or world space. OnCaching saves the
 * starting position in the chosen space, and OnRestoring writes it back. OnStay either blends from
 * that start toward a target point along a curve or, in additive mode, keeps adding a curve-scaled
 * velocity each frame. The space setting is read on each call, so caching and restoring use the
 * same space only if it is not changed in between.
 */
using UnityEngine;
using Director;
using CoreFoundation.Variables;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Transform/Move Clip", typeof(DirectorActorTrack))]
    public class MoveClip : DirectorClip
    {
        #region Fields

        [SerializeField]
        private bool additiveMode = false;

        [SerializeField]
        private NEnum space = new NEnum(UnityEngine.Space.Self);

        [SerializeField]
        private AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

        [SerializeField]
        private NVector3  point = new NVector3(Vector3.zero);

        Vector3 pointCache = Vector3.zero;

        #endregion

        #region ActionItem Override Methods

        protected override void OnCaching()
        {
            base.OnCaching();

            Transform self = Target;
            if(self != null)
            {
                // Local space caches localPosition, so the move is relative to the parent; world
                // space caches position.
                if((UnityEngine.Space)space.Value == UnityEngine.Space.Self)
                {
                    pointCache = self.localPosition;
                }
                else
                {
                    pointCache = self.position;
                }
            }
        }
        
        protected override void OnRestoring()
        {
            Transform self = Target;
            if(self != null)
            {
                if((UnityEngine.Space)space.Value == UnityEngine.Space.Self)
                {
                    self.localPosition = pointCache;
                }
                else
                {
                    self.position = pointCache;
                }
            }

            base.OnRestoring();
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);

            Transform self = Target;
            if (curve == null || self == null)
                return;

            float duration = Duration;
            // Normalized progress; a zero duration gives 0, so the actor stays at its start in
            // blend mode.
            float factor = duration == 0 ? 0 : (selfTime / duration);
            var pointDelta = point.Value - pointCache;
            float value  = curve.Evaluate(factor);
            if (additiveMode)
            {
                // Additive mode treats point as a per-second velocity scaled by the curve, so the
                // distance covered depends on how many frames run, not on selfTime; scaled or
                // unscaled delta follows the player's time setting.
                float deltaTime = player.IsScaleTime ? Time.deltaTime : Time.unscaledDeltaTime;
                if ((UnityEngine.Space)space.Value == UnityEngine.Space.Self)
                {
                    self.localPosition += point.Value * value * deltaTime;
                }
                else
                {
                    self.position += point.Value * value * deltaTime;
                }
            }
            else
            {
                // Blend from the cached start: with start (0,0,0), point (10,0,0), a linear curve
                // and selfTime 1 of 2, the factor 0.5 puts the actor at (5,0,0).
                if ((UnityEngine.Space)space.Value == UnityEngine.Space.Self)
                {
                    self.localPosition = pointCache + pointDelta * value;
                }
                else
                {
                    self.position = pointCache + pointDelta * value;
                }
            }
        }

        #endregion
    }
}
