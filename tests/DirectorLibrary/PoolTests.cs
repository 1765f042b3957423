/*
 * Builds an effect pool from a template player and follows one instance through its cycle: spawned
 * as an idle copy, played on use, sent back to the pool when it finishes, handed out again and
 * stopped by recycling.
 */
using CoreFoundation;
using Director;
using DirectorLibrary;
using Tests.Director;
using UnityEngine;
using Xunit;

namespace Tests.DirectorLibrary
{
    /// <summary>EffectPlayer as a pooled object: built, used, finished and recycled by an ObjectSpawner.</summary>
    public class PoolTests : EngineTest
    {
        [Fact]
        public void PooledEffectPlaysWhenUsedAndGoesBackToItsPoolWhenFinished()
        {
            EffectPlayer template = Timeline.Player(0.5f);
            // Disable makes a finished player deactivate its object, which the check after the ten
            // frames reads.
            template.StopMethod = DirectorStopMethod.Disable;
            Timeline.Graph<TraceAction>(Timeline.GlobalTrack(template), 0.2f).name = "Hit";
            ObjectSpawner<EffectPlayer> spawner = new ObjectSpawner<EffectPlayer>(template, 1);

            EffectPlayer effect = spawner.Spawn();
            Assert.NotSame(template, effect);
            Assert.False(effect.AutoPlay);
            Assert.True(effect.IsCache());
            effect.OnUsed();
            Assert.True(effect.IsPlaying);
            EngineLoop.Frames(10, 0.1f);
            Assert.Equal(new[] { "Hit:Trigger@0.2", "Hit:Restore" }, Timeline.Trace);
            Assert.False(effect.gameObject.activeSelf);
            Assert.Equal(1, spawner.ResidueCount);

            // The single pooled instance comes back, not a fresh copy.
            Assert.Same(effect, spawner.Spawn());
            effect.OnUsed();
            EngineLoop.Frames(4, 0.1f);
            // Four 0.1 s frames pass the 0.2 firetime again and add a third trace entry, but no
            // restore yet.
            Assert.Equal(3, Timeline.Trace.Count);
            spawner.RecycleAll();
            Assert.False(effect.IsPlaying);
            Assert.Equal("Hit:Restore", Timeline.Trace[3]);
        }
    }
}
