// Stand-in for the Unity engine's RenderSettings, LightmapSettings, LightmapData and LightProbes (UnityEngine) and
// the lighting enums of UnityEngine.Rendering: hold the scene's lighting settings; nothing is lit.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0,
        Flat = 3
    }

    public enum DefaultReflectionMode
    {
        Skybox = 0,
        Custom = 1
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }
}

namespace UnityEngine
{
    public enum LightmapsMode
    {
        NonDirectional = 0
    }

    public static partial class RenderSettings
    {
        public static Material skybox { get; set; }

        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;

        public static DefaultReflectionMode defaultReflectionMode { get; set; } = DefaultReflectionMode.Skybox;
    }

    public static partial class LightmapSettings
    {
        private static LightmapData[] maps = new LightmapData[0];

        public static LightmapData[] lightmaps
        {
            get { return (LightmapData[])maps.Clone(); }
            set { maps = value == null ? new LightmapData[0] : (LightmapData[])value.Clone(); }
        }

        public static LightmapsMode lightmapsMode { get; set; }

        public static LightProbes lightProbes { get; set; }
    }

    public partial class LightmapData
    {
        public Texture2D lightmapLight { get; set; }

        public Texture2D lightmapDir { get; set; }
    }

    public partial class LightProbes : Object
    {
    }
}
