// Stand-in for the Unity engine's Graphics and GL (UnityEngine) and CommandBuffer with its targets (UnityEngine.Rendering):
// the draw calls are recorded, in order, so that they can be read back; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static partial class Graphics
    {
        /// <summary>Stand-in only: one recorded call, by name, with its arguments.</summary>
        public partial class Call
        {
            public readonly string name;
            public readonly object[] args;

            public Call(string name, params object[] args)
            {
                this.name = name;
                this.args = args;
            }
        }

        /// <summary>Stand-in only: the Blit and ExecuteCommandBuffer calls so far; an executed buffer's commands are copied.</summary>
        public static readonly List<Call> calls = new List<Call>();

        public static void Blit(Texture source, RenderTexture dest, Material mat = null, int pass = -1)
        {
            calls.Add(new Call("Blit", source, dest, mat, pass));
        }

        public static void ExecuteCommandBuffer(CommandBuffer buffer)
        {
            calls.Add(new Call("ExecuteCommandBuffer", buffer, buffer.calls.ToArray()));
        }
    }

    public static partial class GL
    {
        public static bool wireframe { get; set; }

        public static bool invertCulling { get; set; }

        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

        public static void PushMatrix() { }

        public static void PopMatrix() { }

        public static void LoadOrtho() { }

        public static void LoadProjectionMatrix(Matrix4x4 mat) { }

        public static void Viewport(Rect pixelRect) { }

        public static void End() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum BuiltinRenderTextureType
    {
        CameraTarget = 2
    }

    public enum CameraEvent
    {
        BeforeForwardOpaque = 10,
        BeforeImageEffects = 18,
        AfterImageEffects = 19
    }

    /// <summary>A render target, built-in or a texture; the stand-in records the calls that name one and reads none.</summary>
    public partial struct RenderTargetIdentifier
    {
        /// <summary>Stand-in only: the texture named, null for a built-in target.</summary>
        public Texture texture;

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            return new RenderTargetIdentifier();
        }

        public static implicit operator RenderTargetIdentifier(Texture texture)
        {
            return new RenderTargetIdentifier { texture = texture };
        }
    }

    public partial class CommandBuffer
    {
        /// <summary>Stand-in only: the commands recorded since the last Clear.</summary>
        public readonly List<Graphics.Call> calls = new List<Graphics.Call>();

        public string name { get; set; } = string.Empty;

        public void Clear()
        {
            calls.Clear();
        }

        public void Release()
        {
            calls.Clear();
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat = null, int pass = -1)
        {
            calls.Add(new Graphics.Call("Blit", source, dest, mat, pass));
        }

        public void SetRenderTarget(RenderTargetIdentifier rt)
        {
            calls.Add(new Graphics.Call("SetRenderTarget", rt));
        }

        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            calls.Add(new Graphics.Call("ClearRenderTarget", clearDepth, clearColor, backgroundColor));
        }

        /// <summary>The property block is copied, as it is when the engine records the command.</summary>
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null)
        {
            MaterialPropertyBlock copy = null;
            if (properties != null)
            {
                copy = new MaterialPropertyBlock();
                copy.CopyFrom(properties);
            }

            calls.Add(new Graphics.Call("DrawMesh", mesh, matrix, material, submeshIndex, shaderPass, copy));
        }
    }
}
