// Stand-in for the Unity engine's Shader and ShaderVariantCollection (UnityEngine): a shader is a name, one per name;
// global shader values and keywords are kept so that they can be read back. Nothing is compiled.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        private static readonly ShaderProperties globals = new ShaderProperties();
        private static readonly HashSet<string> globalKeywords = new HashSet<string>();

        private Shader()
        {
        }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public int maximumLOD { get; set; } = int.MaxValue;

        /// <summary>Every name gives a shader; the same one while it lives.</summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!found.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                found[name] = shader;
            }

            return shader;
        }

        public static void SetGlobalVector(string name, Vector4 value) { globals.vectors[name] = value; }

        public static Vector4 GetGlobalVector(string name) { return globals.GetVector(name); }

        public static void EnableKeyword(string keyword) { globalKeywords.Add(keyword); }

        public static void DisableKeyword(string keyword) { globalKeywords.Remove(keyword); }

        public static bool IsKeywordEnabled(string keyword) { return globalKeywords.Contains(keyword); }
    }

    public partial class ShaderVariantCollection : Object
    {
        public void WarmUp()
        {
        }
    }
}
