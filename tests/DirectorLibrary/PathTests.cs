/*
 * Checks the path maths in PathUtility, then plays paths in three ways. A PathClip on a path track
 * moves a transform along the path. Two clips check facing and a designated speed with a smooth
 * start. PathManager plays a path object on an actor that the finder looks up by id. Path data is
 * written into CurvePath as JSON, including the two-point Line path. The manager test ends with
 * the path object switched off and the id given to Play reported to the script-side proxy.
 */
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using DirectorLibrary;
using Tests.Director;
using UnityEngine;
using Xunit;

namespace Tests.DirectorLibrary
{
    /// <summary>Paths: the maths, a path clip on a path track, and a path played by the path manager.</summary>
    public class PathTests : EngineTest
    {
        /// <summary>Two linear points from (0,0,0) to (10,0,0), facing +x, over one second.</summary>
        private const string Line = "{\"pathType\":1,\"pathTime\":1,\"points\":["
            + "{\"position\":{\"x\":0,\"y\":0,\"z\":0},\"startTimeSub\":0,\"forwardType\":1,\"targetPos\":{\"x\":1,\"y\":0,\"z\":0},\"smoothness\":1},"
            + "{\"position\":{\"x\":10,\"y\":0,\"z\":0},\"startTimeSub\":1,\"forwardType\":1,\"targetPos\":{\"x\":1,\"y\":0,\"z\":0},\"smoothness\":1}]}";

        [Fact]
        public void PathUtilityRampsSpeedAndFollowsCatmullRomCurves()
        {
            // With these arguments the distance moved is 5 at time 1, 10 at time 3 and 0 for
            // negative time; at distance 5 the speed is 10.
            Assert.Equal(5f, PathUtility.VariableSpeedMoveDistance(0, 0, 2, 10, 1), 4);
            Assert.Equal(10f, PathUtility.VariableSpeedMoveDistance(0, 0, 2, 10, 3));
            Assert.Equal(0f, PathUtility.VariableSpeedMoveDistance(0, 0, 2, 10, -1));
            Assert.Equal(10f, PathUtility.GetVariableMotionSpeedByDistance(0, 0, 2, 10, 5), 4);
            Vector3 p0 = new Vector3(-1, 0, 0), p1 = Vector3.zero, p2 = new Vector3(1, 1, 0), p3 = new Vector3(2, 1, 0);
            // The segment runs from p1 at 0 to p2; t = 1.5 is expected to give p2, so t past 1
            // lands on the segment's end.
            Assert.Equal(p1, PathUtility.GetCurvePathPosition(p0, p1, p2, p3, 0));
            Assert.Equal(p2, PathUtility.GetCurvePathPosition(p0, p1, p2, p3, 1.5f));
            // With evenly spaced points on a line, the segment between the middle two is a
            // straight 3 units long.
            Assert.Equal(3f, PathUtility.CalculateCurveLength(new Vector3(-3, 0, 0), Vector3.zero, new Vector3(3, 0, 0), new Vector3(6, 0, 0), 10), 3);
        }

        [Fact]
        public void PathClipMovesItsTargetAlongTheCurvePathAndStopPutsItBack()
        {
            EffectPlayer player = Timeline.Player(2f);
            PathTrack track = Timeline.Add<PathTrack>(Timeline.Add<DirectorGlobalGroup>(player));
            PathClip clip = Timeline.Graph<PathClip>(track, 0.2f, 1.2f);
            // The path data goes on the CurvePath on the clip's own GameObject.
            Timeline.Fill(clip.GetComponent<CurvePath>(), Line);
            Transform mover = new GameObject("Mover").transform;
            clip.TargetAgentObject("targetObject", mover);
            Timeline.Play(player, 5);

            // Line covers 10 units in 1 s from the fire time of 0.2, so at PlaybackTime 0.4 the
            // mover is at x = 2.
            Assert.Equal(10f * (player.PlaybackTime - 0.2f), mover.position.x, 3);
            Assert.True(Quaternion.LookRotation(Vector3.right) == mover.rotation);
            // Past the path's end the target stands at its last point.
            EngineLoop.Frames(10, 0.1f);
            Assert.Equal(10f, mover.position.x, 3);
            // Stop puts the mover back at the origin, unrotated.
            player.Stop();
            Assert.Equal(Vector3.zero, mover.position);
            Assert.True(Quaternion.identity == mover.rotation);
        }

        [Fact]
        public void PathClipsFaceTheirRunIntoAPointAfterACurveAndPaceADesignatedSmoothBegin()
        {
            EffectPlayer player = Timeline.Player(3f);
            DirectorGlobalGroup group = Timeline.Add<DirectorGlobalGroup>(player);
            // Run-forward facing on three points along +x, the first a curve.
            PathClip run = Timeline.Graph<PathClip>(Timeline.Add<PathTrack>(group), 0.2f, 2f);
            Timeline.Fill(run.GetComponent<CurvePath>(), "{\"pathType\":1,\"pathTime\":2,\"points\":[{\"startTimeSub\":0,\"pointType\":2,\"forwardType\":2},"
                + "{\"position\":{\"x\":10,\"y\":0,\"z\":0},\"startTimeSub\":0.5,\"forwardType\":2},{\"position\":{\"x\":20,\"y\":0,\"z\":0},\"forwardType\":2}]}");
            Transform runner = new GameObject("Runner").transform;
            run.TargetAgentObject("targetObject", runner);
            // A designated speed with a smooth begin runs from where the target stands (-10) to (10,0,0).
            PathClip ease = Timeline.Graph<PathClip>(Timeline.Add<PathTrack>(group), 0.2f, 2f);
            Timeline.Fill(ease.GetComponent<CurvePath>(), "{\"pathType\":1,\"speedType\":0,\"isSmoothnessBegin\":true,\"pathTime\":2,\"points\":["
                + "{\"startTimeSub\":0,\"pathLength\":10},{\"position\":{\"x\":10,\"y\":0,\"z\":0}}]}");
            Transform eased = new GameObject("Eased").transform;
            eased.position = new Vector3(-10, 0, 0);
            ease.TargetAgentObject("targetObject", eased);
            // Fifteen frames leave both clips a little over 1 s in, the range checked below.
            Timeline.Play(player, 15);

            float time = player.PlaybackTime - 0.2f;
            Assert.InRange(time, 1.01f, 1.2f);
            // After the curve point, run-forward facing looks along +x.
            Assert.True(Quaternion.LookRotation(Vector3.right) == runner.rotation);
            // The eased mover's x is its start of -10 plus the ramped distance, from the same
            // utility the first test checks.
            Assert.Equal(-10f + PathUtility.VariableSpeedMoveDistance(0, 0, 2, 20, time), eased.position.x, 3);
        }

        [Fact]
        public void PathManagerPlaysAPathOnAnActorAndTellsTheGameWhenItStops()
        {
            Transform actor = new GameObject("Actor").transform;
            // The actor is stored under 42, the id passed to PathManager.Play; the finder looks
            // actors up by its first parameter's IntValue.
            UOAActorFinder.Actors[42] = actor;
            GameObject pathObject = new GameObject("Path");
            pathObject.SetActive(false);
            CurvePath path = pathObject.AddComponent<CurvePath>();
            path.enabled = false;
            Timeline.Fill(path, Line);
            Timeline.Fill(path, "{\"target\":{\"finderName\":\"Tests.DirectorLibrary.UOAActorFinder\",\"parameters\":[{\"type\":0,\"intValue\":0}]}}");

            // After five frames of the one-second Line path the actor is halfway, at x = 5; ten
            // more frames end the path, and 7, the last argument to Play, is reported to
            // PathProxy.
            Assert.True(PathManager.Instance.Play(pathObject, 42, 0, 7));
            EngineLoop.Frames(5, 0.1f);
            Assert.Equal(5f, actor.position.x, 3);
            EngineLoop.Frames(10, 0.1f);

            Assert.Equal(new[] { 7 }, GameWorld.Luas.Proxies.PathProxy.Instance.Stopped);
            Assert.False(pathObject.activeSelf);
            Assert.False(path.enabled);
        }
    }

    /// <summary>The game's actor finder: finds an actor by the id in its first parameter.</summary>
    public class UOAActorFinder : IUObjectAgentFinder
    {
        public static readonly Dictionary<int, Transform> Actors = new Dictionary<int, Transform>();

        /// <summary>
        /// Looks the actor up by parameters[0].IntValue and returns null when no actor is stored
        /// under that id.
        /// </summary>
        public Object Find(NValue[] parameters)
        {
            Transform actor;
            return Actors.TryGetValue(parameters[0].IntValue, out actor) ? actor : null;
        }

        public void Refresh()
        {
        }
    }
}

namespace GameWorld.Luas.Proxies
{
    /// <summary>The game's script-side path proxy, told when a path the manager played has stopped.</summary>
    public class PathProxy
    {
        public static PathProxy Instance { get; } = new PathProxy();

        /// <summary>
        /// Holds the ids passed to StopPath, in call order.
        /// </summary>
        public readonly List<int> Stopped = new List<int>();

        public void StopPath(int id)
        {
            Stopped.Add(id);
        }
    }
}
