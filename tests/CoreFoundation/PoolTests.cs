/*
 * Exercises ObjectSpawner and PoolComponent: building instances from a template, spawning and
 * recycling them, growing the pool, and destroying everything. Item logs each lifecycle call into
 * the calls list that the test class shares with every item, so the tests can check the exact
 * order of build, spawn, recycle and destroy steps across several items. Other tests show how the
 * pool grows under each IncreaseMode and how templates are copied according to their kind: plain
 * classes, GameObjects, components or a builder delegate.
 */
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Utilities;
using UnityEngine;
using Xunit;

namespace Tests.CoreFoundation
{
    public class PoolTests : EngineTest
    {
        /// <summary>
        /// One list for the whole test class. Every Item gets the same list, so the entries from
        /// all items land in one order.
        /// </summary>
        private readonly List<string> calls = new List<string>();

        /// <summary>A pooled item that clones itself and hears each step of its life in the pool.</summary>
        private sealed class Item : IPoolObject
        {
            private readonly List<string> calls;
            /// <summary>
            /// Set in OnBuilded; an item can call it with itself to go back to the spawner that
            /// built it.
            /// </summary>
            public SpawnerRecycler Recycler;
            public string Name;

            public Item(List<string> calls, string name)
            {
                this.calls = calls;
                Name = name;
            }

            /// <summary>
            /// A clone's name gets an apostrophe, so log entries show whether a clone or the given
            /// instance was used.
            /// </summary>
            public IPoolObject Clone() { return new Item(calls, Name + "'"); }

            public void OnBuilded(SpawnerRecycler recycler) { Recycler = recycler; calls.Add("built " + Name); }

            public void OnSpawned() { calls.Add("spawned " + Name); }

            public void OnUsed(params object[] arguments) { }

            public void OnRecycled() { calls.Add("recycled " + Name); }

            /// <summary>
            /// Answers true, so the spawner goes ahead with the destroy, and the log shows a
            /// "destroying" entry for each item.
            /// </summary>
            public bool OnDestroying() { calls.Add("destroying " + Name); return true; }
        }

        private sealed class Plain
        {
            public int Value = 7;
        }

        [Fact]
        public void PoolComponentBuildsSpawnsAndRecyclesUnderItself()
        {
            StartApp();
            GameObject bullet = new GameObject("Bullet");
            GameObject poolObject = new GameObject("Pool");
            // A pool of two copies of the Bullet template, parented under the Pool object.
            PoolComponent pool = AddFilled<PoolComponent>(poolObject, "{\"count\":2}", ("template", bullet.transform));
            pool.Spawned.AddListener(t => calls.Add("spawned " + t.name));
            pool.Recycled.AddListener(t => calls.Add("recycled " + t.name));
            pool.Completed.AddListener(() => calls.Add("completed"));

            // Three spawns from a pool built for two. The expected log puts "completed" between
            // the second and third "spawned" entries.
            Transform first = pool.Spawn();
            Transform second = pool.Spawn();
            Transform third = pool.Spawn();
            Assert.True(pool.Recycle(second));
            // The template itself was never spawned by the pool, so it cannot be recycled.
            Assert.False(pool.Recycle(bullet.transform));
            EngineLoop.Frame();

            // The third spawn grew the pool to four children: two are active, and the recycled
            // second plus the fourth, never spawned, make up the ResidueCount of 2.
            Assert.Equal(4, poolObject.transform.childCount);
            Assert.Equal(2, pool.ResidueCount);
            Assert.True(first.gameObject.activeSelf && third.gameObject.activeSelf);
            Assert.False(second.gameObject.activeSelf);
            Assert.False(poolObject.transform.GetChild(3).gameObject.activeSelf);
            // A recycled item goes back under the pool object and is deactivated.
            Assert.Same(poolObject.transform, second.parent);
            Assert.Equal(new[] { "spawned Bullet(Clone)", "spawned Bullet(Clone)", "completed", "spawned Bullet(Clone)",
                "recycled Bullet(Clone)" }, calls);

            pool.DestroyAll();
            EngineLoop.Frame();
            Assert.Equal(0, poolObject.transform.childCount);
            // DestroyAll also removes the template; Unity's overloaded == reports a destroyed
            // object as equal to null.
            Assert.True(bullet == null);
        }

        [Fact]
        public void PoolGrowsByItsIncreaseMode()
        {
            // Pairs each IncreaseMode with the capacity expected after three spawns: 0 → 4, -1 →
            // 4, 3 → 5. Mode -2 stays at 2 and takes back items that are still in use, so the
            // third spawn returns the first item again.
            int[] modes = { 0, -1, 3, -2 };
            int[] capacities = { 4, 4, 5, 2 };
            for (int i = 0; i < modes.Length; i++)
            {
                ObjectSpawner<Item> spawner = new ObjectSpawner<Item>(new Item(calls, "t"), 2) { IncreaseMode = modes[i] };
                spawner.Capacity = 1;
                Item first = spawner.Spawn();
                Item second = spawner.Spawn();
                Item third = spawner.Spawn();

                Assert.Equal(capacities[i], spawner.Capacity);
                Assert.Equal(modes[i] == -2, ReferenceEquals(first, third));
                // Recovery takes back the slots in turn, so the next one is the second, not the first again.
                Assert.Equal(modes[i] == -2, ReferenceEquals(second, spawner.Spawn()));
            }
        }

        [Fact]
        public void PooledItemsHearEachStepAndCanReturnThemselves()
        {
            ObjectSpawner<Item> spawner = new ObjectSpawner<Item>();
            // The null entry is skipped: the log shows only a and b being built. Given instances
            // are used as they are, not cloned, because no apostrophe appears.
            spawner.Build(new Item(calls, "t"), new[] { new Item(calls, "a"), null, new Item(calls, "b") });
            Item a = spawner.Spawn();
            Item b = spawner.Spawn();
            // The item goes back through the delegate it got in OnBuilded. Recycling it again
            // still answers true, but the log holds only one "recycled a".
            Assert.True(a.Recycler(a));
            Assert.True(spawner.Recycle(a));
            List<string> walked = new List<string>();
            // The callback returns false, and the walk still visits both items, reporting a as
            // idle and b as in use.
            spawner.Foreach((item, used) => { walked.Add(item.Name + " " + used); return false; });
            // b is still in use, so the expected log shows it recycled before both items are
            // destroyed. Afterwards capacity is 0 and Spawn returns null.
            spawner.DestroyAll();

            Assert.Equal(new[] { "a False", "b True" }, walked);
            Assert.Equal(new[] { "built a", "built b", "spawned a", "spawned b", "recycled a", "recycled b", "destroying a", "destroying b" }, calls);
            Assert.Equal(0, spawner.Capacity);
            Assert.Null(spawner.Spawn());
        }

        [Fact]
        public void TemplatesAreClonedByTheirKind()
        {
            StartApp();
            Plain plain = new ObjectSpawner<Plain>(new Plain { Value = 3 }, 1).Spawn();
            GameObject box = new ObjectSpawner<GameObject>(new GameObject("Box"), 1).Spawn();
            Camera camera = new ObjectSpawner<Camera>(new GameObject("Eye").AddComponent<Camera>(), 1).Spawn();
            // A builder delegate replaces cloning: each built item gets the template's Value plus
            // 1, so 3 becomes 4.
            ObjectSpawner<Plain> builder = new ObjectSpawner<Plain>(t => new Plain { Value = t.Value + 1 });
            builder.Build(new Plain { Value = 3 }, 1);

            Assert.Equal(3, plain.Value);
            // A GameObject or a component template is copied into a new object whose name has the
            // "(Clone)" suffix that Unity's Instantiate adds.
            Assert.Equal("Box(Clone)", box.name);
            Assert.Equal("Eye(Clone)", camera.gameObject.name);
            Assert.Equal(4, builder.Spawn().Value);
        }
    }
}
