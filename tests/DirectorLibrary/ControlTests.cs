/*
 * Drives timelines with global-track actions that control the player, timers that call
 * UnityEvents, activation actions, Mecanim parameter setters and a few one-off graphs. Each test
 * checks the state after fixed runs of 0.1 s frames. Each builds its player through Timeline,
 * plays it, then jumps, pauses, stops or replays to see what the graphs do on reverse and on stop.
 * One test swaps the global log handler and restores it itself, and checks that Stop restores the
 * time scale a graph changed.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using DirectorLibrary;
using Tests.Director;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests.DirectorLibrary
{
    /// <summary>Player control, timers, activation, the Animator setters and the small misc graphs.</summary>
    public class ControlTests : EngineTest
    {
        [Fact]
        public void GotoPauseAndStopActionsControlTheirPlayer()
        {
            EffectPlayer player = Timeline.Player(1f);
            int finished = 0;
            // Counting Finished shows that the stop made by the StopPlayer action raises it
            // exactly once.
            player.Finished += p => finished++;
            DirectorGlobalTrack track = Timeline.GlobalTrack(player);
            // GotoTime at 0.2 jumps the play head to 0.8, past PausePlayer at 0.5; the checks show
            // the pause still takes effect, leaving the player paused at 0.8.
            Timeline.Graph<GotoTime>(track, 0.2f, 0f, "{\"playbackTime\":{\"value\":0.8}}");
            Timeline.Graph<PausePlayer>(track, 0.5f);
            Timeline.Graph<StopPlayer>(track, 0.9f);
            // Late shares StopPlayer's fire time but follows it in sibling order; the empty trace
            // shows it never fires once the player has stopped.
            Timeline.Graph<TraceAction>(track, 0.9f).name = "Late";
            Timeline.Play(player, 5);
            Assert.Equal(0.8f, player.PlaybackTime);
            Assert.True(player.IsPaused);

            // Frames while paused leave the play head at 0.8.
            EngineLoop.Frames(3, 0.1f);
            Assert.Equal(0.8f, player.PlaybackTime);
            player.Resume();
            // One frame after Resume reaches 0.9, where StopPlayer ends play.
            EngineLoop.Frame(0.1f);
            Assert.False(player.IsPlaying);
            Assert.False(player.IsPaused);
            Assert.Equal(1, finished);
            Assert.Empty(Timeline.Trace);
        }

        [Fact]
        public void TimerCallsItsEventOncePerPlayUnlessItLoops()
        {
            EffectPlayer player = Timeline.Player(0.5f);
            // With a 0.5 s duration and Loop, the 20 frames cover several passes of the timeline.
            player.LoopMode = LoopMode.Loop;
            DirectorGlobalTrack track = Timeline.GlobalTrack(player);
            int once = 0, looping = 0;
            // Both timers start at 0.1 and wait 0.2; over all the passes the one without loop
            // calls its event once and the looping one three times.
            Get<UnityEvent>(Timeline.Graph<Timer>(track, 0.1f, 0f, "{\"time\":0.2}"), "action").AddListener(() => once++);
            Get<UnityEvent>(Timeline.Graph<Timer>(track, 0.1f, 0f, "{\"time\":0.2,\"loop\":true}"), "action").AddListener(() => looping++);
            Timeline.Play(player, 20);
            Assert.Equal(1, once);
            Assert.Equal(3, looping);

            // A play stopped after two frames does not reach the timer's time, and frames while
            // stopped do not advance it, so once stays at 1.
            player.Stop();
            player.Play();
            EngineLoop.Frames(2, 0.1f);
            player.Stop();
            EngineLoop.Frames(5, 0.1f);
            Assert.Equal(1, once);

            // Six frames of a fresh play let the timer run out again, so a new play re-arms the
            // once-only timer.
            player.Play();
            EngineLoop.Frames(6, 0.1f);
            Assert.Equal(2, once);
        }

        [Fact]
        public void ActivationActionsSetActiveStatesAndGiveThemBack()
        {
            EffectPlayer player = Timeline.Player(1f);
            // The condition's result follows this player variable: while it is false the lamp is
            // switched off, and after it is set to true the lamp stays on.
            NBool open = (NBool)player.AddVariable(NamedVariableType.Bool, "open");
            GameObject hero = new GameObject("Hero");
            GameObject door = new GameObject("Door");
            door.SetActive(false);
            GameObject lamp = new GameObject("Lamp");
            // SetActive on the hero's actor track switches the hero off at 0.2, and
            // SetGameObjectActive switches the door on.
            Timeline.Graph<SetActive>(Timeline.ActorTrack(player, hero.transform), 0.2f);
            DirectorGlobalTrack track = Timeline.GlobalTrack(player);
            SetGameObjectActive show = Timeline.Graph<SetGameObjectActive>(track, 0.2f, 0f, "{\"active\":{\"value\":true}}");
            Set(show, "target.value", door);
            ConditionActive condition = Timeline.Graph<ConditionActive>(track, 0.2f, 0f,
                "{\"condition\":{\"mode\":2,\"operands\":[{\"id\":1}]},\"targets\":[{\"id\":-1}]}");
            Set(condition, "targets", new[] { new NObject(lamp) });
            Timeline.Play(player, 5);
            Assert.Equal(new[] { false, true, false }, new[] { hero.activeSelf, door.activeSelf, lamp.activeSelf });

            // Jumping back to 0 reverses all three actions, giving each object its earlier state.
            player.Goto(0f);
            EngineLoop.Frame(0.1f);
            Assert.Equal(new[] { true, false, true }, new[] { hero.activeSelf, door.activeSelf, lamp.activeSelf });

            // With open true, passing 0.2 again leaves the lamp on.
            open.Value = true;
            EngineLoop.Frames(3, 0.1f);
            Assert.True(lamp.activeSelf);
            // Stop brings back the states from before play.
            player.Stop();
            Assert.Equal(new[] { true, false, true }, new[] { hero.activeSelf, door.activeSelf, lamp.activeSelf });
        }

        [Fact]
        public void MecanimSettersDriveTheAnimatorAndReapplyTheEarlierOneOnReverse()
        {
            EffectPlayer player = Timeline.Player(1f);
            GameObject hero = new GameObject("Hero");
            Animator animator = hero.AddComponent<Animator>();
            DirectorActorGroup group = Timeline.Add<DirectorActorGroup>(player);
            group.TargetAgent.Object = hero.transform;
            MecanimTrack track = Timeline.Add<MecanimTrack>(group);
            Timeline.Graph<SetMecanimFloat>(track, 0.2f, 0f, "{\"paramName\":\"speed\",\"floatValue\":2}");
            Timeline.Graph<SetMecanimInteger>(track, 0.4f, 0f, "{\"paramName\":\"count\",\"intValue\":3}");
            Timeline.Graph<SetMecanimBoolean>(track, 0.4f, 0f, "{\"paramName\":\"run\",\"boolValue\":true}");
            // The two speed setters at 0.2 and 0.6 bracket the integer and bool setters at 0.4, so
            // the final speed is 5.
            Timeline.Graph<SetMecanimFloat>(track, 0.6f, 0f, "{\"paramName\":\"speed\",\"floatValue\":5}");
            Timeline.Play(player, 8);
            Assert.Equal(5f, animator.GetFloat("speed"));
            Assert.Equal(3, animator.GetInteger("count"));
            Assert.True(animator.GetBool("run"));

            // The Animator records its calls; clearing them shows that jumping back to 0.5 causes
            // only a Play call.
            animator.calls.Clear();
            player.Goto(0.5f);
            EngineLoop.Frame(0.1f);
            Assert.Equal(new[] { "Play" }, animator.calls);
            // Zeroing speed first shows that the value 2 seen at 0.3 comes from the 0.2 setter
            // being applied again on reverse.
            animator.SetFloat("speed", 0f);
            player.Goto(0.3f);
            EngineLoop.Frame(0.1f);
            Assert.Equal(2f, animator.GetFloat("speed"));

            // Another timeline on the same Animator goes on after this one is destroyed.
            EffectPlayer other = Timeline.Player(1f);
            DirectorActorGroup second = Timeline.Add<DirectorActorGroup>(other);
            second.TargetAgent.Object = hero.transform;
            Timeline.Graph<SetMecanimFloat>(Timeline.Add<MecanimTrack>(second), 0.2f, 0f, "{\"paramName\":\"speed\",\"floatValue\":7}");
            Timeline.Play(other, 1);
            // Destroying the first player while a second still drives the same Animator must throw
            // nothing; the second one's setter still gives 7 after a Goto to 0.
            Object.Destroy(player.gameObject);
            EngineLoop.Frames(3, 0.1f);
            other.Goto(0f);
            EngineLoop.Frame(0.1f);
            Assert.Equal(7f, animator.GetFloat("speed"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void MiscGraphsSeedRandomLogAndCurveTheTimeScale()
        {
            EffectPlayer player = Timeline.Player(1f, "{\"scaleTime\":false}");
            DirectorGlobalTrack track = Timeline.GlobalTrack(player);
            Timeline.Graph<RandomSeed>(track, 0.2f);
            Timeline.Graph<DebugLog>(track, 0.2f, 0f, "{\"type\":3,\"message\":{\"value\":\"info\"}}");
            Timeline.Graph<DebugLog>(track, 0.2f, 0f, "{\"type\":2,\"message\":{\"value\":\"warn\"}}");
            Timeline.Graph<DebugLog>(track, 0.2f, 0f, "{\"type\":0,\"message\":{\"value\":\"error\"}}");
            Timeline.Graph<DebugLog>(track, 0.2f, 0f, "{\"type\":4,\"message\":{\"value\":\"boom\"}}");
            TimeScaleCurve curve = Timeline.Graph<TimeScaleCurve>(track, 0.2f, 0.4f);
            Set(curve, "curve", AnimationCurve.Linear(0, 1, 1, 0.5f));
            // Log output goes to a recording handler only during play, and finally puts the old
            // handler back even if play throws.
            RecordingLog log = new RecordingLog();
            ILogHandler saved = Log.LogHandler;
            Log.LogHandler = log;
            try
            {
                Timeline.Play(player, 4);
            }
            finally
            {
                Log.LogHandler = saved;
            }

            // RandomSeed has seeded Random with Time.renderedFrameCount, so seeding the same way
            // again reproduces the value already drawn.
            float drawn = UnityEngine.Random.value;
            UnityEngine.Random.InitState(Time.renderedFrameCount);
            Assert.Equal(UnityEngine.Random.value, drawn);
            // Each DebugLog type is recorded as a different line in the recording handler.
            Assert.Equal(new[] { "info 3 info", "warning warn", "error error", "exception boom" }, log.Lines);
            EngineLoop.Frame(0.1f);
            // The curve falls linearly from 1 to 0.5 over the clip, so at progress f the time
            // scale is 1 - 0.5f; for example, at PlaybackTime 0.4, f = 0.5 and the time scale is
            // 0.75.
            Assert.Equal(1f - 0.5f * (player.PlaybackTime - 0.2f) / 0.4f, Time.timeScale, 3);
            player.Stop();
            // Stop returns the time scale to 1.
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
