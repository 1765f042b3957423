/*
 * Contract for elements that record render commands into a CommandBuffer.
 */
using UnityEngine.Rendering;

namespace ExtraFoundation.Components
{
    public interface IRenderElement
    {
        void SetRenderData(CommandBuffer buffer);
        int Index { get; }
    }
}
