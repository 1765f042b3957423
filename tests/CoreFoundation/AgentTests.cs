/*
 * Checks how a UObjectAgent resolves its object, either given directly or looked up by a finder
 * from NValue parameters, and converts it to a Transform or GameObject. It also checks that a
 * child finder keeps its result until Refresh, and that a UObjectSnapshot puts back the stored
 * public fields, properties and position.
 */
using CoreFoundation;
using CoreFoundation.Utilities;
using CoreFoundation.Variables;
using UnityEngine;
using Xunit;

namespace Tests.CoreFoundation
{
    /// <summary>A script whose public state a snapshot records.</summary>
    public class SnapshotTarget : MonoBehaviour
    {
        public float speed = 1f;
        public Color tint = Color.white;

        public int Level { get; set; }
    }

    public class AgentTests : EngineTest
    {
        /// <summary>
        /// Wraps a Unity object as an NValue of type Object, the form in which finders take their
        /// parameters; the string overload below does the same for names and paths.
        /// </summary>
        private static NValue Value(Object value)
        {
            return new NValue { Type = MutableType.Object, ObjectValue = value };
        }

        private static NValue Value(string value)
        {
            return new NValue { Type = MutableType.String, StringValue = value };
        }

        [Fact]
        public void AgentGivesItsObjectOrWhatItsFinderFinds()
        {
            StartApp();
            Transform body = new GameObject("Body").transform;
            Transform hand = new GameObject("Hand").transform;
            new GameObject("Arm").transform.SetParent(body);
            hand.SetParent(body.Find("Arm"));

            UObjectAgent direct = new UObjectAgent(body.gameObject);
            UObjectAgent child = new UObjectAgent(new UOAChildFinder(), Value(body), Value("Arm/Hand"));
            // With a null parent, the name alone still reaches Hand, even though it sits two
            // levels below the root Body.
            UObjectAgent byName = new UObjectAgent(new UOAChildFinder(), Value((Object)null), Value("Hand"));
            UObjectAgent variable = new UObjectAgent(new UOANVariableFinder(), Value(hand.gameObject));

            Assert.Same(body, direct.To<Transform>());
            Assert.Same(hand, child.Object);
            Assert.Same(hand, byName.Object as Transform);
            Assert.Same(hand, variable.To<Transform>());
            Assert.Same(hand.gameObject, child.To<GameObject>());
        }

        [Fact]
        public void ChildFinderKeepsWhatItFoundUntilRefreshed()
        {
            Transform parent = new GameObject("Parent").transform;
            // Only the finder's type name is serialized here, yet the lookups below work once the
            // parameters are set afterwards.
            UObjectAgent agent = JsonUtility.FromJson<UObjectAgent>("{\"finderName\":\"CoreFoundation.UOAChildFinder\"}");
            agent.Parameters = new[] { Value(parent), Value("Item") };
            // Nothing named Item exists yet, and this null is not kept: the read after the child
            // appears finds it.
            Assert.Null(agent.Object);

            Transform first = new GameObject("Item").transform;
            first.SetParent(parent);
            Assert.Same(first, agent.Object);
            first.name = "Old";
            Transform second = new GameObject("Item").transform;
            second.SetParent(parent);
            // The first result stays even though it was renamed and a new Item child now exists;
            // only Refresh looks again.
            Assert.Same(first, agent.Object);
            agent.Refresh();
            Assert.Same(second, agent.Object);

            agent.Finder = null;
            agent.Object = parent;
            Assert.Same(parent, agent.Object);
            agent.Parameters = new[] { Value(parent) };
            // Setting a finder again drops the object set by hand, and with no name parameter the
            // finder finds nothing.
            agent.Finder = new UOAChildFinder();
            Assert.Null(agent.Object);
        }

        [Fact]
        public void SnapshotRestoresWhatWasStored()
        {
            GameObject go = new GameObject("Actor");
            SnapshotTarget target = go.AddComponent<SnapshotTarget>();
            Transform child = new GameObject("Child").transform;
            child.SetParent(go.transform);
            SnapshotTarget childTarget = child.gameObject.AddComponent<SnapshotTarget>();
            go.AddComponent<Camera>().fieldOfView = 30f;
            go.transform.position = new Vector3(1f, 2f, 3f);
            UObjectSnapshot snapshot = new UObjectSnapshot();
            UObjectSnapshot shallow = new UObjectSnapshot();
            // Passing true also records the child's script, as the later asserts show; the store
            // without it covers only Actor itself.
            snapshot.Store(go, true);
            shallow.Store(go);

            go.transform.position = Vector3.zero;
            target.speed = 5f;
            target.tint = Color.red;
            target.Level = 3;
            childTarget.speed = 7f;
            go.GetComponent<Camera>().fieldOfView = 90f;
            snapshot.Restore();
            Assert.Equal(1f, childTarget.speed);
            childTarget.speed = 8f;
            target.speed = 9f;
            // The shallow restore takes the root's speed from 9 back to 1 and its Level from 3 to
            // 0, but leaves the child's 8 alone.
            shallow.Restore();

            Assert.Equal(new Vector3(1f, 2f, 3f), go.transform.position);
            Assert.Equal((1f, 0, 8f), (target.speed, target.Level, childTarget.speed));
            Assert.Equal(Color.white, target.tint);
            // The field of view stays at 90 after both restores, so neither snapshot brings back
            // the camera's value.
            Assert.Equal(90f, go.GetComponent<Camera>().fieldOfView);
        }
    }
}
