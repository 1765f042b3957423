/*
 * Tests EffectPlayer's playback on the engine loop: time order of graph events, tie order at equal
 * times, Goto jumps, pause and resume, stop with and without restore, skip, the stop methods, the
 * loop modes, negative speed, and play with time scale 0. Most tests use ThreeGraphs and compare
 * Timeline.Trace, whose entries are "name:event", with Trigger and Reverse carrying the play head
 * time. Tests move the play head with Goto and then advance one EngineLoop frame of 0.1 s, which
 * is where the jump's events show up.
 */
using CoreFoundation;
using Director;
using DirectorLibrary;
using UnityEngine;
using Xunit;

namespace Tests.Director
{
    /// <summary>Playing a timeline on the engine's player loop, and controlling the play.</summary>
    public class PlayerTests : EngineTest
    {
        /// <summary>Track one: A at 0.3, clip C over 0.5..0.7; track two: B at 0.6.</summary>
        private static EffectPlayer ThreeGraphs(float duration = 1f)
        {
            EffectPlayer player = Timeline.Player(duration);
            // Both tracks sit in one global group, so A, C and B share a timeline but fire in time
            // order across tracks.
            DirectorGlobalGroup group = Timeline.Add<DirectorGlobalGroup>(player);
            DirectorGlobalTrack one = Timeline.Add<DirectorGlobalTrack>(group);
            DirectorGlobalTrack two = Timeline.Add<DirectorGlobalTrack>(group);
            Timeline.Graph<TraceAction>(one, 0.3f).name = "A";
            Timeline.Graph<TraceClip>(one, 0.5f, 0.2f).name = "C";
            Timeline.Graph<TraceAction>(two, 0.6f).name = "B";
            return player;
        }

        [Fact]
        public void PlayRunsGraphsInTimeOrderThenFinishesAndDestroys()
        {
            EffectPlayer player = ThreeGraphs();
            player.StopMethod = DirectorStopMethod.Destroy;
            int finished = 0;
            player.Finished += p => finished++;

            Timeline.Run(player);

            Assert.Equal(new[]
            {
                "A:Trigger@0.3", "C:Enter", "C:Stay0.0", "B:Trigger@0.6", "C:Stay0.1", "C:Stay0.2", "C:Exit",
                "B:Restore", "C:Restore", "A:Restore",
            }, Timeline.Trace);
            Assert.Equal(1, finished);
            // Unity's overloaded == reports the destroyed player as null.
            Assert.True(player == null);
        }

        [Fact]
        public void SameTimeEventsRunBySiblingOrderForwardAndReversedBackward()
        {
            EffectPlayer player = Timeline.Player(1f);
            DirectorGlobalTrack track = Timeline.GlobalTrack(player);
            Timeline.Graph<TraceAction>(track, 0.3f).name = "X";
            Timeline.Graph<TraceAction>(track, 0.3f).name = "Y";
            // A track one level deeper: an actor group in a folder group.
            DirectorActorGroup actors = Timeline.Add<DirectorActorGroup>(Timeline.Add<DirectorFolderGroup>(player));
            DirectorActorTrack deep = Timeline.Add<DirectorActorTrack>(actors);
            Timeline.Graph<TraceAction>(deep, 0.3f).name = "P";
            Timeline.Graph<TraceAction>(deep, 0.3f).name = "Q";
            Timeline.Play(player, 5);
            player.Goto(0.1f);
            EngineLoop.Frame(0.1f);

            Assert.Equal(new[]
            {
                "X:Trigger@0.3", "Y:Trigger@0.3", "P:Trigger@0.3", "Q:Trigger@0.3",
                "Y:Restore", "Y:Reverse@0.1", "X:Restore", "X:Reverse@0.1", "Q:Restore", "Q:Reverse@0.1", "P:Restore", "P:Reverse@0.1",
            }, Timeline.Trace);
        }

        [Fact]
        public void GotoJumpsForwardThroughEventsAndBackwardWithReverseEvents()
        {
            EffectPlayer player = ThreeGraphs();
            Timeline.Play(player, 1);
            player.Goto(0.9f);
            EngineLoop.Frame(0.1f);
            Assert.Equal(0.9f, player.PlaybackTime);
            // A forward jump fires every graph passed at the jump time (@0.9), and the clip stays
            // once at its own end (0.2) before exiting.
            Assert.Equal(new[] { "A:Trigger@0.9", "C:Enter", "B:Trigger@0.9", "C:Stay0.2", "C:Exit" }, Timeline.Trace);

            Timeline.Trace.Clear();
            player.Goto(0.4f);
            EngineLoop.Frame(0.1f);
            // Going back to 0.4 undoes C and B but not A at 0.3, which lies before the new time.
            Assert.Equal(new[] { "C:ReverseEnter", "B:Restore", "B:Reverse@0.4", "C:Stay0.0", "C:Restore", "C:ReverseExit" }, Timeline.Trace);
        }

        [Fact]
        public void APlayHeadHeldOnAFireTimeFiresItsGraphsOnce()
        {
            EffectPlayer player = Timeline.Player(1f);
            DirectorGlobalTrack track = Timeline.GlobalTrack(player);
            Timeline.Graph<TraceAction>(track, 0.3f).name = "A";
            Timeline.Graph<TraceClip>(track, 0.3f).name = "I";
            Timeline.Play(player, 1);
            player.Goto(0.3f);
            EngineLoop.Frame(0.1f);
            player.Goto(0.3f);
            EngineLoop.Frame(0.1f);
            Assert.Equal(new[] { "A:Trigger@0.3", "I:Enter", "I:Stay0.0", "I:Exit" }, Timeline.Trace);
        }

        [Fact]
        public void PauseHoldsTheTimeAndResumeGoesOn()
        {
            EffectPlayer player = ThreeGraphs();
            Timeline.Play(player, 3);
            player.Pause();
            float paused = player.PlaybackTime;
            EngineLoop.Frames(10, 0.1f);
            Assert.True(player.IsPaused);
            Assert.Equal(paused, player.PlaybackTime);
            // While paused, ten frames neither move the time nor fire anything.
            Assert.Empty(Timeline.Trace);

            player.Resume();
            EngineLoop.Frames(3, 0.1f);
            Assert.True(player.IsPlaying);
            Assert.Equal(new[] { "A:Trigger@0.3" }, Timeline.Trace);
        }

        [Fact]
        public void StopRestoresOnlyWhenTheTimelineRestores()
        {
            EffectPlayer restoring = ThreeGraphs();
            Timeline.Play(restoring, 7);
            restoring.Stop();
            // Stop restores only what has fired, latest first (C, then A), and rewinds the time to
            // 0.
            Assert.Equal(new[] { "A:Trigger@0.3", "C:Enter", "C:Stay0.0", "C:Restore", "A:Restore" }, Timeline.Trace);
            Assert.False(restoring.IsPlaying);
            Assert.Equal(0f, restoring.PlaybackTime);

            EffectPlayer keeping = ThreeGraphs();
            keeping.IsRestore = false;
            Timeline.Play(keeping, 7);
            keeping.Stop();
            // With IsRestore off, Stop leaves the graphs as they are, so no Restore entries
            // appear.
            Assert.Equal(new[] { "A:Trigger@0.3", "C:Enter", "C:Stay0.0" }, Timeline.Trace);
        }

        [Fact]
        public void SkipEndsThePlayAndTheNextPlayStartsClean()
        {
            EffectPlayer player = ThreeGraphs();
            int finished = 0;
            player.Finished += p => finished++;
            Timeline.Play(player, 2);
            player.Skip();
            Assert.False(player.IsPlaying);
            Assert.Equal(1, finished);
            Assert.Equal(new[]
            {
                "A:Trigger@1.0", "C:Enter", "B:Trigger@1.0", "C:Stay0.2", "C:Exit", "B:Restore", "C:Restore", "A:Restore",
            }, Timeline.Trace);

            Timeline.Trace.Clear();
            player.Play();
            EngineLoop.Frames(2, 0.1f);
            // The next play starts from time 0, so two frames are too few to reach A at 0.3.
            Assert.Empty(Timeline.Trace);
        }

        [Theory]
        [InlineData(DirectorStopMethod.Disable, false)]
        [InlineData(DirectorStopMethod.Nothing, true)]
        public void FinishedPlayerIsDisabledOrLeftAsItIs(DirectorStopMethod method, bool active)
        {
            EffectPlayer player = ThreeGraphs();
            player.StopMethod = method;
            Timeline.Run(player);

            Assert.False(player.IsPlaying);
            // Disable deactivates the finished player's GameObject, while Nothing leaves it
            // active.
            Assert.Equal(active, player.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(LoopMode.None, false, "A:Trigger@0.2|A:Restore")]
        [InlineData(LoopMode.Loop, true, "A:Trigger@0.2|A:Restore|A:Reverse@0.0|A:Trigger@0.2|A:Restore|A:Reverse@0.0|A:Trigger@0.2")]
        [InlineData(LoopMode.PingPong, true, "A:Trigger@0.2|A:Restore|A:Reverse@0.1|A:Trigger@0.2")]
        public void EndRuleOfEachLoopMode(LoopMode mode, bool playing, string trace)
        {
            EffectPlayer player = Timeline.Player(0.5f);
            player.LoopMode = mode;
            Timeline.Graph<TraceAction>(Timeline.GlobalTrack(player), 0.2f).name = "A";
            Timeline.Play(player, 16);

            Assert.Equal(playing, player.IsPlaying);
            Assert.Equal(trace, string.Join("|", Timeline.Trace));
        }

        [Fact]
        public void NegativeSpeedPlaysBackwardAndPausesAtTheStart()
        {
            EffectPlayer player = ThreeGraphs();
            Timeline.Play(player, 1);
            player.PlaybackSpeed = -5f;
            player.Goto(0.95f);
            EngineLoop.Frame(0.1f);
            Timeline.Trace.Clear();
            EngineLoop.Frame(0.1f);
            // One frame at speed -5 moves 0.5 back: 0.95 - 5 × 0.1 = 0.45.
            Assert.Equal(0.45f, player.PlaybackTime, 3);

            EngineLoop.Frame(0.1f);
            // The next frame would pass 0, so the time stops at 0 and the player pauses instead of
            // finishing.
            Assert.True(player.IsPaused);
            Assert.Equal(0f, player.PlaybackTime);
            Assert.Equal(new[]
            {
                "C:ReverseEnter", "B:Restore", "B:Reverse@0.5", "C:Stay0.0", "C:Restore", "C:ReverseExit",
                "A:Restore", "A:Reverse@0.0",
            }, Timeline.Trace);
        }

        [Fact]
        public void LateUpdateOnUnscaledTimePlaysWhileGameTimeStands()
        {
            // The JSON sets updateMethod 1 and turns scaleTime off. With Time.timeScale at 0, A
            // still fires within six frames.
            EffectPlayer player = Timeline.Player(1f, "{\"updateMethod\":1,\"scaleTime\":false}");
            Timeline.Graph<TraceAction>(Timeline.GlobalTrack(player), 0.3f).name = "A";
            Time.timeScale = 0f;
            Timeline.Play(player, 6);

            Assert.Equal(new[] { "A:Trigger@0.3" }, Timeline.Trace);
        }
    }
}
