/*
 * Tests the handle types. It covers DefaultHandle's dependencies, listeners and completion, and
 * Interrupt ending a handle with its children and coroutines. It also checks how StepHandle and
 * ParallelHandle weigh their parts' progress, and that engine-operation handles finish on the
 * frame their operation does.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CoreFoundation;
using UnityEngine;
using Xunit;

namespace Tests.CoreFoundation.Assets
{
    /// <summary>The asynchronous handles that every load returns.</summary>
    public class HandleTests : EngineTest
    {
        [Fact]
        public void HandleCompletesOnceItsDependenciesAreDoneAndTellsItsListeners()
        {
            List<string> calls = new List<string>();
            DefaultHandle handle = new DefaultHandle();
            ProgressHandle dependency = new ProgressHandle();
            DefaultHandle dropped = new DefaultHandle();
            DefaultHandle follower = new DefaultHandle();
            // Three listener kinds: a plain callback, a callback given the data 7 as data[0], and
            // a follower handle that completes along with this one.
            handle.Listen(h => calls.Add("plain"));
            handle.Listen((h, data) => calls.Add("data " + data[0]), 7);
            handle.Listen(follower);
            handle.Depend(dependency);
            handle.Depend(dropped);
            // Undepend returns true for a dependency it held. dropped then no longer counts, so
            // progress follows the one remaining dependency at 0.5.
            Assert.True(handle.Undepend(dropped));
            dependency.SetProgress(0.5f);
            Assert.Equal(0.5f, handle.Progress);

            // Complete is held back while a dependency is unfinished. After the dependency
            // completes, a second Complete finishes the handle, runs the callbacks in registration
            // order and completes the follower.
            handle.Complete();
            Assert.False(handle.IsCompleted);
            dependency.Complete();
            handle.Complete();
            Assert.True(handle.IsCompleted);
            Assert.True(follower.IsCompleted);
            Assert.Equal(new[] { "plain", "data 7" }, calls);
            // After completion, Undepend of the former dependency returns false.
            Assert.False(handle.Undepend(dependency));
        }

        [Fact]
        public void InterruptEndsTheHandleItsDependenciesAndCoroutines()
        {
            StartApp();
            int ticks = 0;
            DefaultHandle handle = new DefaultHandle();
            DefaultHandle child = new DefaultHandle();
            bool fired = false;
            handle.Listen(h => fired = true);
            handle.Depend(child);
            // The coroutine bumps ticks every frame. Interrupt(true) must stop it, so ticks keeps
            // the value it had at the interrupt.
            handle.Depend(App.StartCoroutine(Tick(() => ticks++)));
            EngineLoop.Frames(2);

            handle.Interrupt(true);
            int stoppedAt = ticks;
            EngineLoop.Frames(2);
            Assert.True(fired);
            Assert.True(handle.IsCompleted);
            Assert.True(child.IsCompleted);
            Assert.Equal(stoppedAt, ticks);
        }

        [Fact]
        public void StepAndParallelHandlesWeighTheirParts()
        {
            ProgressHandle first = new ProgressHandle(0.5f);
            ProgressHandle second = new ProgressHandle(0.5f);
            StepHandle step = new StepHandle(first, 0.4f);
            // StepHandle: the first step weighs 0.4 at progress 0.5, giving 0.2. After NextStep
            // the first step counts in full, so 0.4 + 0.6 × 0.5 = 0.7.
            Assert.Equal(0.2f, step.Progress, 3);
            step.NextStep(second, 0.6f);
            Assert.Equal(0.7f, step.Progress, 3);

            ProgressHandle done = new ProgressHandle(1f);
            ParallelHandle parallel = new ParallelHandle(first, done);
            // A ParallelHandle with parts at 0.5 and 1 reports 0.75. In added both parts sit at
            // 0.5, so the weights 0.7 and 0.5 still give 0.5.
            Assert.Equal(0.75f, parallel.Progress, 3);
            ParallelHandle added = new ParallelHandle();
            added.Add(second, 0.7f);
            added.Add(first, 0.5f);
            Assert.Equal(0.5f, added.Progress, 3);

            // Like DefaultHandle, a parallel Complete waits until every part has completed.
            parallel.Complete();
            Assert.False(parallel.IsCompleted);
            first.Complete();
            Assert.False(parallel.IsCompleted);
            done.Complete();
            Assert.True(parallel.IsCompleted);
        }

        [Fact]
        public void EngineOperationHandlesAreDoneWhenTheirOperationIs()
        {
            string file = Path.Combine(Application.temporaryCachePath, "handle.txt");
            File.WriteAllText(file, "data");
            WWWHandle www = new WWWHandle(new WWW("file://" + file));
            // Resources.LoadAsync of an asset that does not exist still completes after one frame,
            // like the WWW file read.
            AsyncOperationHandle operation = new AsyncOperationHandle(Resources.LoadAsync("none", typeof(TextAsset)));
            Assert.False(www.IsCompleted);
            Assert.False(operation.IsCompleted);

            EngineLoop.Frame();
            Assert.True(www.IsCompleted);
            Assert.Equal(1f, www.Progress);
            Assert.True(operation.IsCompleted);
        }

        private static IEnumerator Tick(System.Action tick)
        {
            while (true)
            {
                tick();
                yield return null;
            }
        }
    }
}
