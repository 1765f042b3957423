/*
 * Poses actors with transform graphs and changes renderers with material, texture-sheet and line
 * graphs, then checks the values mid-clip and what Stop restores. Each actor gets its own fresh
 * GameObject and actor track from Actor, all under one player. The graphs mostly fire at 0.2 s and
 * last 0.4 s, and the expected values are computed from the player's PlaybackTime rather than
 * fixed numbers. After five 0.1 s frames the clips are part way through. The checks after Stop
 * rely on the player putting back what each graph changed.
 */
using CoreFoundation.Variables;
using Director;
using DirectorLibrary;
using Tests.Director;
using UnityEngine;
using Xunit;

namespace Tests.DirectorLibrary
{
    /// <summary>Graphs on actor tracks: transform movers, renderers and materials.</summary>
    public class ActorTests : EngineTest
    {
        /// <summary>
        /// Makes a parentless actor at the origin with identity rotation and unit scale, and
        /// returns the new actor track through track; callers reuse one track variable, overwriting
        /// it for each actor.
        /// </summary>
        private static Transform Actor(EffectPlayer player, string name, out DirectorActorTrack track)
        {
            Transform actor = new GameObject(name).transform;
            track = Timeline.ActorTrack(player, actor);
            return actor;
        }

        /// <summary>
        /// Vectors count as equal within a length of 0.001, which absorbs float error from
        /// interpolation.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);
        }

        /// <summary>
        /// Unity's Quaternion == compares by dot product with a small tolerance, so this is a
        /// near-equality rather than an exact match.
        /// </summary>
        private static void Near(Quaternion expected, Quaternion actual)
        {
            Assert.True(expected == actual, expected + " != " + actual);
        }

        [Fact]
        public void MoversPoseTheirActorsAndStopGivesThePoseBack()
        {
            EffectPlayer player = Timeline.Player(1f);
            DirectorActorTrack track;
            Transform move = Actor(player, "Move", out track);
            // MoveClip reaches its point (4,0,0) at the clip's end, so midway the actor stands at
            // (2,0,0), as the later check against 4 * p expects.
            Timeline.Graph<MoveClip>(track, 0.2f, 0.4f, "{\"point\":{\"value\":{\"x\":4,\"y\":0,\"z\":0}}}");
            Transform rotate = Actor(player, "Rotate", out track);
            Timeline.Graph<RotateClip>(track, 0.2f, 0.4f, "{\"angle\":{\"value\":{\"x\":0,\"y\":90,\"z\":0}}}");
            Transform scale = Actor(player, "Scale", out track);
            Timeline.Graph<ScaleClip>(track, 0.2f, 0.4f, "{\"scale\":{\"value\":{\"x\":3,\"y\":3,\"z\":3}}}");
            Transform goal = new GameObject("Goal").transform;
            goal.position = new Vector3(0, 0, 10);
            Transform side = new GameObject("Side").transform;
            side.position = new Vector3(10, 0, 0);
            Transform moveTo = Actor(player, "MoveTo", out track);
            Timeline.Graph<MoveToTarget>(track, 0.2f, 0.4f).TargetAgentObject("toTarget", goal);
            Transform rotateTo = Actor(player, "RotateTo", out track);
            Timeline.Graph<RotateToTarget>(track, 0.2f, 0.4f).TargetAgentObject("toTarget", side);
            Transform lookAt = Actor(player, "LookAt", out track);
            Timeline.Graph<LookAtTarget>(track, 0.2f).TargetAgentObject("toTarget", side);
            Transform lookAtPoint = Actor(player, "LookAtPoint", out track);
            Timeline.Graph<LookAtPoint>(track, 0.2f, 0f, "{\"point\":{\"value\":{\"x\":0,\"y\":0,\"z\":-5}}}");
            Transform follow = Actor(player, "Follow", out track);
            // With yaw 90 and distance 2 in world space, the follower is expected 2 units along +x
            // from goal at (0,0,10), that is at (2,0,10).
            FollowTarget followTarget = Timeline.Graph<FollowTarget>(track, 0.2f, 0.4f, "{\"yaw\":90,\"distance\":2}");
            followTarget.TargetAgentObject("target", goal);
            Get<NEnum>(followTarget, "space").Value = Space.World;
            Transform sync = Actor(player, "Sync", out track);
            // The checks after play show this sync copies side's position, takes goal as parent,
            // sets a local rotation of 45 degrees about y and copies big's scale of 3.
            SyncTransform syncTransform = Timeline.Graph<SyncTransform>(track, 0.2f, 0.4f,
                "{\"syncPosition\":true,\"syncRotation\":true,\"rotationSpace\":1,\"rotationValue\":{\"value\":{\"x\":0,\"y\":45,\"z\":0}},\"syncScale\":true,\"syncParent\":true}");
            Set(syncTransform, "positionTarget.value", side);
            Transform big = new GameObject("Big").transform;
            big.localScale = Vector3.one * 3;
            Set(syncTransform, "scaleTarget.value", big);
            Set(syncTransform, "parentTarget.value", goal);
            Transform grow = Actor(player, "Grow", out track);
            // With no scale target, scaleValue (2,2,2) becomes the actor's local scale.
            Timeline.Graph<SyncTransform>(track, 0.2f, 0.4f, "{\"syncScale\":true,\"scaleValue\":{\"value\":{\"x\":2,\"y\":2,\"z\":2}}}");
            // World space under a tilted, scaled parent: turns about the world's axes, scale against the parent's.
            Transform tilted = new GameObject("Tilted").transform;
            tilted.rotation = Quaternion.Euler(90, 0, 0);
            tilted.localScale = Vector3.one * 2;
            Transform turn = Actor(player, "Turn", out track);
            // A world-space turn rotates about the world y axis on top of the parent's tilt, so
            // the expected rotation is Euler(0, 90p, 0) * tilted.rotation.
            Get<NEnum>(Timeline.Graph<RotateClip>(track, 0.2f, 0.4f, "{\"angle\":{\"value\":{\"x\":0,\"y\":90,\"z\":0}}}"), "space").Value = Space.World;
            Transform spin = Actor(player, "Spin", out track);
            // The tilted parent's forward points straight down, which a turn about world y leaves
            // in place; so in additive mode only the full rotation, not forward, shows the spin.
            Get<NEnum>(Timeline.Graph<RotateClip>(track, 0.2f, 0.4f, "{\"additiveMode\":true,\"angle\":{\"value\":{\"x\":0,\"y\":90,\"z\":0}}}"), "space").Value = Space.World;
            Transform sized = Actor(player, "Sized", out track);
            // Matching big's scale of 3 under a parent scaled by 2 needs a local scale of 1.5.
            Set(Timeline.Graph<SyncTransform>(track, 0.2f, 0.4f, "{\"syncScale\":true}"), "scaleTarget.value", big);
            // SetParent with false keeps local values, so turn, spin and sized take on the
            // parent's 90-degree x tilt and its scale of 2.
            foreach (Transform child in new[] { turn, spin, sized })
            {
                child.SetParent(tilted, false);
            }

            Timeline.Play(player, 5);

            // p is the clips' progress: were PlaybackTime 0.4, p would be (0.4 - 0.2) / 0.4 = 0.5,
            // and move would be expected at x = 2.
            float p = (player.PlaybackTime - 0.2f) / 0.4f;
            Near(new Vector3(4 * p, 0, 0), move.localPosition);
            Near(Quaternion.Euler(0, 90 * p, 0), rotate.rotation);
            Near(Vector3.one * (1 + 2 * p), scale.localScale);
            Near(new Vector3(0, 0, 10 * p), moveTo.position);
            Near(Quaternion.Lerp(Quaternion.identity, Quaternion.LookRotation(Vector3.right), p), rotateTo.rotation);
            Near(Quaternion.LookRotation(Vector3.right), lookAt.rotation);
            Near(Quaternion.LookRotation(Vector3.back), lookAtPoint.rotation);
            Near(new Vector3(2, 0, 10), follow.position);
            Near(side.position, sync.position);
            Near(Quaternion.Euler(0, 45, 0), sync.localRotation);
            Assert.Same(goal, sync.parent);
            Near(Vector3.one * 3, sync.localScale);
            Near(Vector3.one * 2, grow.localScale);
            Near(Quaternion.Euler(0, 90 * p, 0) * tilted.rotation, turn.rotation);
            Near(tilted.forward, spin.forward);
            Assert.False(tilted.rotation == spin.rotation);
            Near(Vector3.one * 1.5f, sized.localScale);

            // Stop must undo every pose, including the parent that syncParent set; the three
            // actors under tilted are left out because they did not start at identity in world
            // space.
            player.Stop();
            foreach (Transform actor in new[] { move, rotate, scale, moveTo, rotateTo, lookAt, lookAtPoint, follow, sync, grow })
            {
                Near(Vector3.zero, actor.position);
                Near(Quaternion.identity, actor.rotation);
                Near(Vector3.one, actor.localScale);
                Assert.Null(actor.parent);
            }
        }

        [Fact]
        public void RendererGraphsChangeBlocksMaterialsAndLinesAndPutThemBack()
        {
            EffectPlayer player = Timeline.Player(1f);
            DirectorActorTrack track;
            // The block set before play holds _Glow 0.1; after Stop the test expects that value
            // back and _MainTex_ST at zero, not the modifier's values.
            MeshRenderer quad = Actor(player, "Quad", out track).gameObject.AddComponent<MeshRenderer>();
            quad.sharedMaterial = new Material(Shader.Find("Standard"));
            MaterialPropertyBlock before = new MaterialPropertyBlock();
            before.SetFloat("_Glow", 0.1f);
            quad.SetPropertyBlock(before);
            // With tiling on, tilingX 2 and tilingY 3 go into the x and y of _MainTex_ST, giving
            // (2,3,0,0).
            Timeline.Graph<MaterialModifier>(track, 0.2f, 0.4f, "{\"tiling\":true,\"tilingX\":{\"value\":{\"value\":2}},\"tilingY\":{\"value\":{\"value\":3}},"
                + "\"propertyDatas\":[{\"name\":\"_Glow\",\"type\":2,\"floatValue\":{\"value\":{\"value\":0.5}}}]}");
            Timeline.Graph<MaterialDataMirror>(track, 0.1f, 0f, "{\"propertyDatas\":[{\"name\":\"_Glow\",\"type\":2}]}");
            MeshRenderer sheet = Actor(player, "Sheet", out track).gameObject.AddComponent<MeshRenderer>();
            sheet.sharedMaterial = new Material(Shader.Find("Standard"));
            // A 2×2 sheet gives each tile a quarter of the texture, hence the scale (0.5,0.5) in
            // _MainTex_ST; the offset (0.5,0.5) is the tile the sheet has reached when checked.
            Timeline.Graph<TextureSheet>(track, 0.2f, 0.4f, "{\"tilesX\":{\"value\":2},\"tilesY\":{\"value\":2},\"fps\":{\"value\":{\"value\":10}},\"endFrame\":{\"value\":3}}");
            MeshRenderer ends = Actor(player, "Ends", out track).gameObject.AddComponent<MeshRenderer>();
            // playMode 6 with a constant curve of 1 holds this sheet on one tile, whose offset the
            // check expects as (0.5, 0).
            Set(Timeline.Graph<TextureSheet>(track, 0.2f, 0.4f, "{\"tilesX\":{\"value\":2},\"tilesY\":{\"value\":2},\"playMode\":6,\"startFrame\":{\"value\":2},"
                + "\"endFrame\":{\"value\":3}}"), "curve", AnimationCurve.Linear(0, 1, 1, 1));
            MeshRenderer swap = Actor(player, "Swap", out track).gameObject.AddComponent<MeshRenderer>();
            Material original = new Material(Shader.Find("Standard"));
            swap.sharedMaterial = original;
            // While the clip runs, the renderer holds a material other than the original. The
            // checks after four more frames show the original comes back and also ends up with the
            // red _Tint.
            Timeline.Graph<MaterialChange>(track, 0.2f, 0.4f, "{\"propertyDatas\":[{\"name\":\"_Tint\",\"type\":0,\"colorValue\":{\"value\":{\"value\":{\"r\":1,\"g\":0,\"b\":0,\"a\":1}}}}]}");
            LineRenderer beam = Actor(player, "Beam", out track).gameObject.AddComponent<LineRenderer>();
            LineRendererController line = Timeline.Graph<LineRendererController>(track, 0.2f, 0.4f);
            Transform from = new GameObject("From").transform;
            Transform to = new GameObject("To").transform;
            to.position = new Vector3(0, 5, 0);
            // The line runs from the origin transform to the target GameObject; after play it has
            // two points, the second at to's position (0,5,0).
            Set(line, "origin.value", from);
            Set(line, "target.value", to.gameObject);
            Timeline.Play(player, 5);

            MaterialPropertyBlock block = new MaterialPropertyBlock();
            quad.GetPropertyBlock(block);
            Assert.Equal(new Vector4(2, 3, 0, 0), block.GetVector("_MainTex_ST"));
            Assert.Equal(0.5f, block.GetFloat("_Glow"));
            sheet.GetPropertyBlock(block);
            Assert.Equal(new Vector4(0.5f, 0.5f, 0.5f, 0.5f), block.GetVector("_MainTex_ST"));
            ends.GetPropertyBlock(block);
            Assert.Equal(new Vector4(0.5f, 0.5f, 0.5f, 0f), block.GetVector("_MainTex_ST"));
            Assert.NotSame(original, swap.sharedMaterial);
            Assert.Equal(new Color(1, 0, 0, 1), swap.sharedMaterial.GetColor("_Tint"));
            Assert.Equal(2, beam.numPositions);
            Assert.Equal(new Vector3(0, 5, 0), beam.GetPosition(1));

            // Four more frames carry play past 0.6, where the clips end.
            EngineLoop.Frames(4, 0.1f);
            Assert.Same(original, swap.sharedMaterial);
            Assert.Equal(new Color(1, 0, 0, 1), original.GetColor("_Tint"));
            // Stop puts back the quad's earlier block and leaves the line with no points.
            player.Stop();
            quad.GetPropertyBlock(block);
            Assert.Equal(0.1f, block.GetFloat("_Glow"));
            Assert.Equal(Vector4.zero, block.GetVector("_MainTex_ST"));
            Assert.Equal(0, beam.numPositions);
        }
    }
}
