/*
 * Tests for the named-variable types: array variables across element types, how array elements are
 * stored, padded and compared, cloning and copying of single-value variables, variables linked by
 * id to a database, and setter data that sets a property or calls a method or delegate. The
 * helpers Linked and Setter build objects as scene data would: they overwrite serialized fields
 * from JSON, then fill in what the JSON cannot carry. Each test builds its own objects and checks
 * the results only through asserts.
 */
using System;
using System.Collections.Generic;
using CoreFoundation.Variables;
using DirectorLibrary;
using UnityEngine;
using Xunit;

namespace Tests.CoreFoundation
{
    /// <summary>A component whose methods a setter calls.</summary>
    public class SetterTarget : MonoBehaviour
    {
        /// <summary>
        /// Records each call in order, so the setter test can check which setters reached this
        /// component and with what argument.
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        public void Ping() { Calls.Add("ping"); }

        /// <summary>
        /// The vector is written with Vector3.ToString, so the test expects "move (1.0, 2.0, 3.0)".
        /// </summary>
        public void Move(Vector3 to) { Calls.Add("move " + to); }
    }

    public class VariableTests : EngineTest
    {
        /// <summary>
        /// Overwrites only the serialized id and leaves the other fields as they are, then attaches
        /// the database. From then on the test expects the variable to read and write the database
        /// entry with that id, not its own value.
        /// </summary>
        private static T Linked<T>(T variable, int id, INamedDatabase database) where T : NamedVariable
        {
            JsonUtility.FromJsonOverwrite("{\"id\":" + id + "}", variable);
            variable.Database = database;
            return variable;
        }

        /// <summary>
        /// The target object is not part of the JSON, so it is put into the targetUObject field
        /// after deserializing.
        /// </summary>
        private static NSetterData Setter(UnityEngine.Object target, string json)
        {
            NSetterData setter = JsonUtility.FromJson<NSetterData>(json);
            Set(setter, "targetUObject", target);
            return setter;
        }

        [Fact]
        public void ArraysKeepEveryElementTypeThroughCloneResizeAndReset()
        {
            // The material sample ends with a null element, so an empty object reference must also
            // survive clone, resize and indexing.
            Material material = new Material(Shader.Find("Standard"));
            // One two-element sample for each element kind: float, int, bool, string, the vector
            // kinds, quaternion, rect, color, an enum (Space) and an object reference.
            Array[] samples =
            {
                new[] { 1.5f, 2f }, new[] { 3, 4 }, new[] { true, false }, new[] { "a", "b" },
                new[] { new Vector2(1, 2), new Vector2(3, 4) }, new[] { new Vector3(1, 2, 3), Vector3.one },
                new[] { new Vector4(1, 2, 3, 4), Vector4.one }, new[] { new Quaternion(0, 0, 1, 0), Quaternion.identity },
                new[] { new Rect(1, 2, 3, 4), new Rect(5, 6, 7, 8) }, new[] { Color.red, Color.blue },
                new[] { Space.Self, Space.World }, new[] { material, null },
            };

            foreach (Array sample in samples)
            {
                NArray array = new NArray(sample);
                // The clone is taken before the resize, so it should still hold the sample's own
                // two elements.
                NArray clone = (NArray)array.Clone();
                array.Resize(3);

                // ValueType must be the CLR element type of the sample, e.g. float for new[] {
                // 1.5f, 2f }.
                Assert.Equal(sample.GetType().GetElementType(), array.ValueType);
                Assert.Equal(new object[] { sample.GetValue(0), sample.GetValue(1) }, new[] { array[0], array[1] });
                // Resize(3) grows the array from two to three elements and keeps the first two.
                Assert.Equal(3, array.Length);
                Assert.Equal(sample.GetValue(1), clone[1]);
                // Reset(1) on the clone leaves a length of one, whatever it held before.
                clone.Reset(1);
                Assert.Equal(1, clone.Length);
            }
        }

        [Fact]
        public void ArrayElementsAreStoredInTheirElementType()
        {
            // Built from a type alone, the array starts empty, so Resize(2) creates both elements.
            NArray colors = new NArray(typeof(Color));
            colors.Resize(2);
            colors[0] = Color.green;
            NArray floats = new NArray(new[] { 1f, 2f });
            // After a null is written and the element type is changed to Int, the test expects the
            // array to be empty.
            floats[1] = null;
            floats.ElementType = NamedVariableType.Int;
            NArray assigned = new NArray(new[] { 1f });
            // Assigning Value replaces the contents with 2f and 3f, and Resize(3) then pads with
            // 0f.
            assigned.Value = new object[] { 2f, 3f };
            assigned.Resize(3);

            // A newly created Color element is expected to be white, not the all-zero
            // default(Color).
            Assert.Equal(new object[] { Color.green, Color.white }, new[] { colors[0], colors[1] });
            Assert.Equal(0, floats.Length);
            // colors, with two elements, compares as 1 against the emptied float array.
            Assert.Equal(1, colors.CompareTo(floats));
            Assert.Equal(int.MinValue, colors.CompareTo(colors.Clone()));
            Assert.Equal(new object[] { 2f, 3f, 0f }, new[] { assigned[0], assigned[1], assigned[2] });
        }

        [Fact]
        public void VariablesCloneAndCopyTheirValue()
        {
            // NBool copies and compares in its own way, the scalable kinds (NSFloat) in theirs; the other kinds share
            // NamedVariable<T>'s, whose CompareValue orders a comparable value (NFloat) and matches any other (NVector3).
            NamedVariable[] variables = { new NBool(true), new NFloat(0.5f), new NVector3(Vector3.up), new NSFloat(2f) };

            foreach (NamedVariable variable in variables)
            {
                // Activator needs a public parameterless constructor on each variable type to
                // build the copy target.
                NamedVariable copy = variable.Clone();
                NamedVariable target = (NamedVariable)Activator.CreateInstance(variable.GetType());
                target.Copy(variable);

                // Both the clone and the copied target must compare equal (0) to the source under
                // that type's own CompareTo.
                Assert.Equal(0, copy.CompareTo(variable));
                Assert.Equal(0, target.CompareTo(variable));
                Assert.Equal(variable.ToString(), target.ToString());
            }
        }

        [Fact]
        public void LinkedVariablesReadAndWriteTheDatabase()
        {
            // A timeline player is the database that its graphs' variables link to by id.
            INamedDatabase database = new GameObject("Player").AddComponent<EffectPlayer>();
            // Ids are handed out in order from 1, so flag, speed and list get 1, 2 and 3, which
            // the Linked calls below rely on.
            NBool shared = (NBool)database.AddVariable(NamedVariableType.Bool, "flag");
            database.AddVariable(NamedVariableType.Float, "speed");
            NArray list = (NArray)database.AddVariable(NamedVariableType.Array, "list");
            NBool linked = Linked(new NBool(false), 1, database);
            NFloat speed = Linked(new NFloat(), 2, database);
            NArray linkedList = Linked(new NArray(), 3, database);
            // No entry has id 0, so writes to this variable are lost and it reads false, as
            // asserted further down.
            NBool empty = Linked(new NBool(true), 0, database);
            // Writes 7 straight into the database's list through its serialized floatValues, so
            // the linked list reads 7f before any assignment.
            JsonUtility.FromJsonOverwrite("{\"floatValues\":[7]}", list);
            object first = linkedList[0];

            linked.Value = true;
            speed.SetValue(4f);
            // Replaces the shared list with [5], and Resize(2) pads it to [5, 0], which the
            // database's own list then shows.
            linkedList.Value = new object[] { 5f };
            linkedList.Resize(2);
            empty.Value = true;

            Assert.True(shared.Value);
            // A clone of a linked variable still reads true, the value of the database entry.
            Assert.True(linked.Clone() is NBool clone && clone.Value);
            Assert.Equal(4f, ((NFloat)database.GetVariable("speed")).Value);
            Assert.Equal(2, list.Length);
            Assert.Equal(new object[] { 7f, 5f, 0f }, new[] { first, list[0], list[1] });
            Assert.False(empty.Value);
            // An unknown id reads false even though the variable's own value is true.
            Assert.False(Linked(new NBool(true), 9, database).Value);
        }

        [Fact]
        public void SetterCallsAPropertyOrAMethodOnItsTarget()
        {
            GameObject go = new GameObject("Target");
            SetterTarget target = go.AddComponent<SetterTarget>();

            // Sets GameObject.layer from the int value (type 0), giving 5.
            Setter(go, "{\"propertyName\":\"layer\",\"paramType\":\"System.Int32\",\"value\":{\"type\":0,\"intValue\":5}}").Invoke();
            Setter(target, "{\"methodName\":\"Ping\",\"paramType\":\"System.Void\"}").Invoke();
            // The Vector3 argument is built from vector4Value (type 5), using x, y and z.
            Setter(target, "{\"methodName\":\"Move\",\"paramType\":\"UnityEngine.Vector3\",\"value\":{\"type\":5,\"vector4Value\":{\"x\":1,\"y\":2,\"z\":3}}}").Invoke();
            // With callState 0, this setter is expected to make no call, so Calls holds only one
            // "ping".
            Setter(target, "{\"callState\":0,\"methodName\":\"Ping\",\"paramType\":\"System.Void\"}").Invoke();
            // A Single parameter type does not match the int layer property, so the layer stays 5.
            Setter(go, "{\"propertyName\":\"layer\",\"paramType\":\"System.Single\"}").Invoke();
            // An unknown method name and a null target (next line) both return without a call and
            // without throwing.
            Setter(target, "{\"methodName\":\"Missing\",\"paramType\":\"System.Void\"}").Invoke();
            Setter(null, "{\"methodName\":\"Ping\",\"paramType\":\"System.Void\"}").Invoke();

            Assert.Equal(5, go.layer);
            Assert.Equal(new[] { "ping", "move (1.0, 2.0, 3.0)" }, target.Calls);
        }

        [Fact]
        public void SetterCallsTheDelegateItWasMadeWith()
        {
            List<string> calls = new List<string>();
            // The Delegate cast selects the constructor overload that takes a Delegate.
            NSetterData none = new NSetterData((Delegate)(Action)(() => calls.Add("none")));
            NSetterData space = new NSetterData((Delegate)(Action<Space>)(s => calls.Add("space " + s)));
            // Value type 10 carries the enum's type name in stringValue and its number in
            // intValue; 1 is Space.Self in Unity.
            JsonUtility.FromJsonOverwrite("{\"value\":{\"type\":10,\"intValue\":1,\"stringValue\":\"UnityEngine.Space\"}}", space);
            // No value is set for this setter, so the int argument comes out as 0, giving "int 0".
            NSetterData number = new NSetterData((Action<int>)(n => calls.Add("int " + n)));

            none.Invoke();
            space.Invoke();
            number.Invoke();

            Assert.Equal(new[] { "none", "space Self", "int 0" }, calls);
        }
    }
}
