/*
 * Motion helpers for moving along a path segment. The two speed functions model a trip of fixed
 * length and time whose speed changes linearly from a start speed to a peak at half time, then
 * linearly to an end speed. The peak is chosen so the distance covered equals the path length. The
 * curve functions evaluate a Catmull-Rom segment between p1 and p2 and estimate its length by
 * summing straight chords.
 */
using UnityEngine;

namespace DirectorLibrary
{
    public static class PathUtility
    {
        public static float VariableSpeedMoveDistance(float beginSpeed, float endSpeed, float moveTime, float pathLength, float t)
        {
            float distance = 0f;
            // Past the end, the full length is returned; this check runs first, so a zero moveTime
            // never reaches the division below.
            if (t >= moveTime)
                return pathLength;

            if (t <= 0f || pathLength <= 0f)
                return distance;

            float halfTime = moveTime * 0.5f;
            float averageSpeed = pathLength / moveTime;
            // Total distance is moveTime/4 × (begin + 2·peak + end), and solving that for
            // pathLength gives this peak. Example: begin 0, end 0, time 2 and length 4 give an
            // average of 2 and a peak of 4.
            float peakSpeed = averageSpeed * 2f - 0.5f * (beginSpeed - endSpeed) - endSpeed;
            if (t < halfTime)
            {
                float acceleration = (peakSpeed - beginSpeed) / halfTime;
                // With that example, t 0.5 gives an acceleration of 4 and a distance of 0.5.
                distance = beginSpeed * t + 0.5f * acceleration * t * t;
            }
            else
            {
                float firstHalfDistance = (beginSpeed + peakSpeed) * halfTime * 0.5f;
                float secondHalfTime = t - halfTime;
                float deceleration = (endSpeed - peakSpeed) / halfTime;
                // In the second half, t 1.5 gives 2 + 2 − 0.5 = 3.5, mirroring the first half.
                distance = firstHalfDistance + peakSpeed * secondHalfTime + 0.5f * deceleration * secondHalfTime * secondHalfTime;
            }
            return distance;
        }

        public static float GetVariableMotionSpeedByDistance(float beginSpeed, float endSpeed, float moveTime, float pathLength, float distance)
        {
            // Inverts the same model with v² = v0² + 2·a·s; there are no guards, so moveTime must
            // be non-zero.
            float speed = 0f;
            float halfTime = moveTime * 0.5f;
            float averageSpeed = pathLength / moveTime;
            float peakSpeed = averageSpeed * 2f - 0.5f * (beginSpeed - endSpeed) - endSpeed;
            float firstHalfDistance = (beginSpeed + peakSpeed) * halfTime * 0.5f;
            if (distance < firstHalfDistance)
            {
                float acceleration = (peakSpeed - beginSpeed) / halfTime;
                // Distance 0.5 in the example gives √4 = 2, matching the speed at t 0.5.
                speed = Mathf.Sqrt(2f * acceleration * distance + beginSpeed * beginSpeed);
            }
            else if (distance == firstHalfDistance)
            {
                speed = peakSpeed;
            }
            else
            {
                float deceleration = (endSpeed - peakSpeed) / halfTime;
                float secondHalfDistance = distance - firstHalfDistance;
                speed = Mathf.Sqrt(2f * deceleration * secondHalfDistance + peakSpeed * peakSpeed);
            }
            return speed;
        }

        public static Vector3 GetCurvePathPosition(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float s)
        {
            s = Mathf.Clamp01(s);
            // Uniform Catmull-Rom form: s 0 yields p1 and s 1 yields p2, while p0 and p3 only
            // shape the tangents.
            return 0.5f * ((-p0 + 3f * p1 - 3f * p2 + p3) * s * s * s
                + (2f * p0 - 5f * p1 + 4f * p2 - p3) * s * s
                + (-p0 + p2) * s
                + 2f * p1);
        }

        public static float CalculateCurveLength(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, int precision)
        {
            float length = 0f;
            // A precision of 0 or less runs no steps and yields 0; larger values add more, shorter
            // chords starting from p1.
            float step = 1f / precision;
            Vector3 lastPoint = p1;
            for (int i = 1; i <= precision; ++i)
            {
                Vector3 point = GetCurvePathPosition(p0, p1, p2, p3, i * step);
                length += Vector3.Distance(point, lastPoint);
                lastPoint = point;
            }
            return length;
        }
    }
}
