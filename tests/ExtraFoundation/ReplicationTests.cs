using System.Linq;
using ExtraFoundation.Components;
using UnityEngine;
using Xunit;

namespace Tests.ExtraFoundation
{
    /// <summary>Job 10: DuplicatorElement, PrefabReplicator, GridTool and DestroyAtRuntime.</summary>
    public class ReplicationTests : UITest
    {
        /// <summary>A duplicator of a template child, as a scene holds it.</summary>
        private static DuplicatorElement Duplicator(int count, string templateName)
        {
            GameObject list = Ui("List", null);
            // The template is a child of the list it is cloned into.
            return AddFilled<DuplicatorElement>(list, null, ("templateObject", Ui("Item", list.transform)), ("cloneCount", count),
                ("templateName", templateName));
        }

        [Fact]
        public void ObjectsAreClonedReplicatedLaidOutAndDestroyed()
        {
            DuplicatorElement duplicator = Duplicator(3, string.Empty);
            GameObject[] clones = duplicator.GetCloneObjects();
            // The template counts as the first of cloneCount. With an empty name format, the
            // clones are named Element_0 and onward.
            Assert.Equal(new[] { "Item", "Element_0", "Element_1" }, clones.Select(c => c.name));
            Assert.All(clones, c => Assert.Same(duplicator.transform, c.transform.parent));
            EngineLoop.Frame();
            // The duplicator disables itself after a frame.
            Assert.False(duplicator.enabled);

            GameObject holder = new GameObject("Holder");
            PrefabReplicator replicator = AddFilled<PrefabReplicator>(holder, "{\"count\":2}", ("prefab", new GameObject("Prefab")));
            Assert.Equal(2, replicator.Instances.Length);
            Assert.All(replicator.Instances, i => Assert.Equal("EditorOnly", i.tag));
            Object.DestroyImmediate(replicator.Instances[0]);
            Set(replicator, "count", 3);
            EngineLoop.Frame();
            // Raising the count refills the destroyed instance as well, giving 3 children.
            Assert.Equal(3, holder.transform.childCount);
            Assert.All(replicator.Instances, i => Assert.Equal("Prefab", i.name));

            GridTool grid = new GameObject("Grid", typeof(GridTool)).GetComponent<GridTool>();
            Set(grid, "childSize", new Vector2(2f, 1f));
            Call(grid, "OnProduce");
            Assert.Equal(9, grid.transform.childCount);
            Transform cell = grid.transform.Find("8");
            Assert.Equal(1, cell.childCount);
            Camera camera = grid.GetComponent<Camera>();
            Assert.True(camera.orthographic);
            // The cell is checked with approximate Vector3 ==. Cell 8 is the top-right of a 3x3
            // grid, with its centre at (2 + 0.5) / 3 = 5/6 of the view on each axis.
            Assert.True(camera.ViewportToWorldPoint(new Vector3(5f / 6f, 5f / 6f, 0f)) == cell.position);
            // Cells keep the child size's shape, twice as wide as tall; the spheres leave the shared default material as it was.
            Vector3 step = grid.transform.Find("4").position - grid.transform.Find("0").position;
            Assert.Equal(2f, step.x / step.y, 4);
            Assert.Equal("Standard", GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<Renderer>().sharedMaterial.shader.name);

            GameObject runtimeOnly = new GameObject("EditorOnly", typeof(DestroyAtRuntime));
            // Unity's == reports the destroyed object as null.
            Assert.True(runtimeOnly == null);
        }

        [Fact]
        public void NamingFormatNamesTheClonesAndFewerClonesDropTheRest()
        {
            DuplicatorElement duplicator = Duplicator(4, "Slot{0}");
            // A count of 4 is the template plus Slot0 to Slot2.
            Assert.Equal("Slot2", duplicator.GetCloneObjects().Last().name);

            Set(duplicator, "cloneCount", 2);
            Assert.Equal(new[] { "Item", "Slot0" }, duplicator.GetCloneObjects().Select(c => c.name));
            // Surplus clones are removed from the hierarchy, not just hidden.
            Assert.Equal(2, duplicator.transform.childCount);
            Set(duplicator, "cloneCount", 0);
            Assert.Equal(new[] { "Item" }, duplicator.GetCloneObjects().Select(c => c.name));
        }
    }
}
