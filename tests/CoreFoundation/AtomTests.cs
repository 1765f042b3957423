/*
 * Tests the Atomic animers that AtomManager runs over simulated frames. It covers linear and
 * smooth movers reaching their targets, replays and edge cases, and how Stop, Complete, ClearEvent
 * and removal from the manager shape updates and events. Watch records each animer's begin and
 * completed events, with its Completed flag, into one ordered list and registers the animer with
 * the manager. Dispose clears the manager so no animer runs on into the next test.
 */
using System.Collections.Generic;
using CoreFoundation.Atomic;
using UnityEngine;
using Xunit;

namespace Tests.CoreFoundation
{
    public class AtomTests : EngineTest
    {
        private readonly List<string> events = new List<string>();

        public AtomTests()
        {
            StartApp();
        }

        public override void Dispose()
        {
            AtomManager.Clear();
            base.Dispose();
        }

        private T Watch<T>(T animer, string label) where T : Animer
        {
            animer.BeginEvent += a => events.Add("begin " + label);
            animer.CompletedEvent += a => events.Add("completed " + label + " " + a.Completed);
            AtomManager.Add(animer);
            return animer;
        }

        [Fact]
        public void MoversReachTheirTargetsOverFrames()
        {
            Mover mover = Watch(new Mover(Vector3.zero, new Vector3(1f, 0f, 0f), 2f), "mover");
            SmoothMover smooth = Watch(new SmoothMover { Position = Vector3.zero, Target = new Vector3(10f, 0f, 0f), Speed = 2f }, "smooth");
            List<float> steps = new List<float>();
            float last = 0f;
            smooth.UpdateEvent += a => { steps.Add(smooth.Position.x - last); last = smooth.Position.x; };
            mover.Play();
            smooth.Play();

            // The mover at speed 2 over four 0.1 s frames covers 2 × 0.4 = 0.8 of its unit path.
            EngineLoop.Frames(4, 0.1f);
            Assert.Equal(new Vector3(0.8f, 0f, 0f), mover.Position);
            Assert.True(EngineLoop.RunUntil(() => smooth.Completed, 100, 0.1f));

            Assert.Equal(new[] { "begin mover", "begin smooth", "completed mover True", "completed smooth True" }, events);
            Assert.Equal(new Vector3(1f, 0f, 0f), mover.Position);
            Assert.Equal(new Vector3(10f, 0f, 0f), smooth.Position);
            // About 65 to 71 update steps, with a step near the end smaller than one at mid-path,
            // show the smooth mover slowing as it nears the target.
            Assert.InRange(steps.Count, 65, 71);
            Assert.True(steps[steps.Count - 2] < steps[steps.Count / 2]);
        }

        [Fact]
        public void SmoothMoverPlayedAgainRunsItsWholePath()
        {
            SmoothMover smooth = Watch(new SmoothMover { Position = Vector3.zero, Target = Vector3.one, Speed = 1f }, "smooth");
            smooth.Play();
            EngineLoop.RunUntil(() => smooth.Completed, 100, 0.1f);

            // Replayed from Vector3.one back toward zero, it is still past 0.9 one 0.1 s frame
            // later. So the second run moves only a little in its first frame and does not finish.
            smooth.Target = Vector3.zero;
            smooth.Play();
            EngineLoop.Frame(0.1f);

            Assert.False(smooth.Completed);
            Assert.True(smooth.Position.x > 0.9f);
        }

        [Fact]
        public void SmoothMoverWhoseRampsOverrunItsPathArrives()
        {
            // Speed 4 over a path of 10 is expected still to arrive within 60 frames.
            SmoothMover smooth = Watch(new SmoothMover { Position = Vector3.zero, Target = new Vector3(10f, 0f, 0f), Speed = 4f }, "smooth");
            smooth.Play();

            Assert.True(EngineLoop.RunUntil(() => smooth.Completed, 60, 0.1f));
        }

        [Fact]
        public void MoverAlreadyAtItsTargetCompletes()
        {
            Mover mover = Watch(new Mover(Vector3.one, Vector3.one, 1f), "mover");
            mover.Play();

            // A mover whose start equals its target must report Completed after a single frame.
            EngineLoop.Frame();

            Assert.True(mover.Completed);
        }

        [Fact]
        public void StopCompleteAndTheManagerListControlUpdates()
        {
            Rotater rotater = Watch(new SmoothRotater(), "rotater");
            Mover mover = Watch(new Mover(Vector3.zero, Vector3.right, 1f), "mover");
            int updates = 0;
            // The handler removes the rotater from the manager on its first update. So it is
            // updated once in all, even though it was added a second time and played again.
            rotater.UpdateEvent += a => { updates++; AtomManager.Remove(a); };
            rotater.Play();
            mover.Play();
            AtomManager.Add(rotater);

            EngineLoop.Frames(2);
            // Stop reports completed False; Complete jumps the mover to its target and reports
            // True.
            rotater.Stop();
            mover.Complete();
            rotater.Play();
            EngineLoop.Frame();

            Assert.Equal(1, updates);
            Assert.Equal(Vector3.right, mover.Position);
            Assert.Equal(new[] { "begin rotater", "begin mover", "completed rotater False", "completed mover True", "begin rotater" }, events);

            // ClearEvent drops the mover's handlers, so the Play and Stop after it add no events.
            mover.ClearEvent();
            mover.Play();
            mover.Stop();
            Assert.Equal(5, events.Count);
        }
    }
}
