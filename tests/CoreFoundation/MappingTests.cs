/*
 * Builds ObjectMapper instances from JSON with JsonUtility and checks that each one creates the
 * class its className names, fills it from the keyed data set and reports the result.
 * MappedSettings and MappedComponent are the targets: one a plain class that hears OnMaped, one a
 * MonoBehaviour that the mapper must place on a GameObject. The later tests check that
 * MutableValue round-trips each supported kind through its copy constructor, and that
 * ScalableFloat and ScalableColor read from the source their type selects.
 */
using System;
using System.Collections.Generic;
using CoreFoundation;
using UnityEngine;
using Xunit;

namespace Tests.CoreFoundation
{
    /// <summary>A class that a mapper fills from its data set.</summary>
    public class MappedSettings : IMappable
    {
        public int count;
        /// <summary>
        /// Private but serialized: the data set's 2.5 reaches it and the test reads it back through
        /// Speed.
        /// </summary>
        [SerializeField] private float speed = 1f;
        /// <summary>
        /// The data set sends 1 here, yet the test still expects 9, so a NonSerialized field keeps
        /// its own value.
        /// </summary>
        [NonSerialized] public int skipped = 9;
        public List<Color> colors;
        public Space space;
        /// <summary>
        /// Set by OnMaped; the test only checks that it is no longer null once mapping has run.
        /// </summary>
        [NonSerialized] public UFullDataSet mapped;

        public string Title { get; set; }

        /// <summary>
        /// The data set sends "changed", but the test expects "fixed", so a property whose setter
        /// is private is left alone.
        /// </summary>
        public string Fixed { get; private set; } = "fixed";

        public float Speed => speed;

        /// <summary>
        /// Runs after the fields are filled and hands over the data set that filled them.
        /// </summary>
        public void OnMaped(UFullDataSet fullDataSet) { mapped = fullDataSet; }
    }

    /// <summary>A component that a mapper adds to a GameObject and fills.</summary>
    public class MappedComponent : MonoBehaviour
    {
        public int level;
    }

    public class MappingTests : EngineTest
    {
        /// <summary>
        /// Keys pair with values by index, for example count with intValue 3 and Title with
        /// "Hello". The enum entry carries intValue 1 and the enum's type name and must come back
        /// as Space.Self. The colors array holds Vector4 entries whose omitted members are 0, so
        /// x=1,w=1 gives Color.red and z=1,w=1 gives Color.blue.
        /// </summary>
        private const string SettingsData = "{\"className\":\"Tests.CoreFoundation.MappedSettings\",\"dataSet\":{"
            + "\"keys\":[\"count\",\"speed\",\"skipped\",\"Title\",\"Fixed\",\"space\"],\"values\":[{\"type\":0,\"intValue\":3},"
            + "{\"type\":1,\"floatValue\":2.5},{\"type\":0,\"intValue\":1},{\"type\":3,\"stringValue\":\"Hello\"},"
            + "{\"type\":3,\"stringValue\":\"changed\"},{\"type\":10,\"intValue\":1,\"stringValue\":\"UnityEngine.Space\"}],"
            + "\"arrayKeys\":[\"colors\"],\"arrays\":[{\"elementType\":9,\"vector4Values\":[{\"x\":1,\"w\":1},{\"z\":1,\"w\":1}]}]}}";

        private static ObjectMapper Mapper(string json)
        {
            // JsonUtility fills only ObjectMapper's serialized fields; nothing is created or
            // mapped until the mapper is used.
            return JsonUtility.FromJson<ObjectMapper>(json);
        }

        [Fact]
        public void MapperFillsAClassFromItsDataSet()
        {
            ObjectMapper mapper = Mapper(SettingsData);
            List<object> maped = new List<object>();
            // Records each instance the mapper reports, so the test can check that Maped fires
            // exactly once.
            mapper.Maped += (instance, data) => maped.Add(instance);

            // The test never calls Map here, so reading Instance alone has to create and fill the
            // object; the last assert checks that a second read returns the same object.
            MappedSettings settings = (MappedSettings)mapper.Instance;

            // Expected: count 3, Speed 2.5 and Title "Hello" come from the data; skipped (9) and
            // Fixed ("fixed") keep their own values; the enum entry gives Space.Self.
            Assert.Equal((3, 2.5f, 9, "Hello", "fixed", Space.Self), (settings.count, settings.Speed, settings.skipped, settings.Title, settings.Fixed, settings.space));
            Assert.Equal(new[] { Color.red, Color.blue }, settings.colors);
            Assert.NotNull(settings.mapped);
            Assert.Equal(new object[] { settings }, maped);
            Assert.Same(settings, mapper.Instance);
        }

        [Fact]
        public void MapperPutsAComponentOnTheGameObject()
        {
            GameObject go = new GameObject("Mapped");
            string json = "{\"className\":\"Tests.CoreFoundation.MappedComponent\",\"dataSet\":{\"keys\":[\"level\"],\"values\":[{\"type\":0,\"intValue\":4}]}}";

            // A component cannot be mapped without a GameObject to put it on, so the argument-free
            // Map answers false.
            Assert.False(Mapper(json).Map());
            Assert.True(Mapper(json).Map(go));
            // The second mapping onto the same GameObject sends level 5 instead of 4, and the next
            // assert expects a single component holding 5, so the mapper reuses the component
            // already there rather than adding a second one.
            Assert.True(Mapper(json.Replace("4", "5")).Map(go));

            Assert.Equal(5, Assert.Single(go.GetComponents<MappedComponent>()).level);
            // Both a class name that resolves to nothing and an empty mapper make Map answer
            // false.
            Assert.False(Mapper("{\"className\":\"Tests.NoSuchClass\"}").Map());
            Assert.False(new ObjectMapper().Map());
        }

        [Fact]
        public void MutableValueHoldsEachKind()
        {
            object[] values = { 3, 1.5f, true, "text", new Vector2(1, 2), new Vector3(1, 2, 3), new Vector4(1, 2, 3, 4), new Quaternion(1, 2, 3, 4),
                new Rect(1, 2, 3, 4), Color.red, Space.Self, new Material(Shader.Find("Standard")) };
            foreach (object value in values)
            {
                // The inner MutableValue takes its type from the value's runtime type and is then
                // filled; the outer copy constructor must carry over both the value and the type.
                MutableValue copy = new MutableValue(new MutableValue(MutableValue.GetType(value.GetType())) { Value = value });

                Assert.Equal(value, copy.Value);
                Assert.Equal(value.GetType(), copy.ValueType);
            }

            // double has no MutableType, so GetType answers None.
            Assert.Equal(MutableType.None, MutableValue.GetType(typeof(double)));
            MutableValue vector = new MutableValue(MutableType.Vector3) { Vector3Value = Vector3.one };
            // Switching to Vector2 and assigning Vector2.zero, then switching back, must read back
            // a full Vector3.zero: the z that was 1 is cleared too, not only x and y.
            vector.Type = MutableType.Vector2;
            vector.Value = Vector2.zero;
            vector.Type = MutableType.Vector3;
            Assert.Equal(Vector3.zero, vector.Vector3Value);
        }

        [Fact]
        public void ScalableFloatReadsItsSource()
        {
            ScalableFloat value = new ScalableFloat(4f) { Min = 2f, Max = 6f };
            // The two curves fill the members named curve1 and curve2; in the constant mode they
            // go unused.
            Set(value, "curve1", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Set(value, "curve2", AnimationCurve.Linear(0f, 1f, 1f, 1f));
            // Constant mode answers the value given to the constructor, 4, at any time.
            float constant = value.GetValue(0.5f);
            value.type = ScalableFloat.SourceType.Curve;
            float curve = value.GetValue(0.5f);
            value.type = ScalableFloat.SourceType.RandomBetweenTwoValues;
            float random = value.GetValue(0.5f);
            value.type = ScalableFloat.SourceType.RandomBetweenTwoCurves;
            float between = value.GetValue(0.5f);
            // Assigning Value switches the source back to Constant, as the later assert on type
            // shows.
            value.Value = 1f;

            // Both the constant read and the curve read must give 4 at time 0.5.
            Assert.Equal((4f, 4f), (constant, curve));
            // The random reads must land between Min and Max, 2 to 6; the two-curve mode must land
            // between 4 and 6.
            Assert.InRange(random, 2f, 6f);
            Assert.InRange(between, 4f, 6f);
            Assert.Equal(ScalableFloat.SourceType.Constant, value.type);
            // The copy constructor carries over the constant 1 that Value just set.
            Assert.Equal(1f, new ScalableFloat(value).GetValue(0.5f));
        }

        [Fact]
        public void ScalableColorReadsItsGradientAndLoopsPastTheEnd()
        {
            // Red runs from 0 to 1 over the gradient, so r reads back as the sampled position.
            Gradient gradient = new Gradient { colorKeys = new[] { new GradientColorKey(new Color(0f, 0f, 0f), 0f), new GradientColorKey(Color.white, 1f) } };
            ScalableColor value = new ScalableColor(Color.red) { type = ScalableColor.SourceType.Gradient };
            Set(value, "gradient1", gradient);
            Set(value, "gradient2", new Gradient());
            LoopMode[] modes = { LoopMode.Once, LoopMode.Loop, LoopMode.PingPong, LoopMode.Clamp };
            // At time 1.25: Once gives 0, Loop wraps 1.25 to 0.25, PingPong reflects it to 0.75
            // and Clamp holds 1.
            float[] expected = { 0f, 0.25f, 0.75f, 1f };

            for (int i = 0; i < modes.Length; i++)
            {
                value.mode = modes[i];
                Assert.Equal(expected[i], value.GetValue(1.25f).r, 3);
            }

            // Inside the gradient no loop mode applies: time 0.5 gives r 0.5.
            Assert.Equal(0.5f, value.GetValue(0.5f).r, 3);
            value.type = ScalableColor.SourceType.RandomBetweenTwoGradients;
            // gradient2 is a default Gradient (white throughout), so a pick between the two
            // gradients at 0.5 gives r between 0.5 and 1.
            Assert.InRange(value.GetValue(0.5f).r, 0.5f, 1f);
            value.type = ScalableColor.SourceType.RandomInGradient;
            Assert.InRange(value.Value.r, 0f, 1f);
            // The copy made after assigning Value must answer green.
            value.Value = Color.green;
            Assert.Equal(Color.green, new ScalableColor(value).GetValue(0.5f));
        }
    }
}
