/*
 * Caches shaders by name in front of Unity's Shader.Find. Find returns a cached entry when one
 * exists; otherwise it asks Shader.Find and caches only a non-null result, under the shader's own
 * name. The Cache overloads preload the map from a list or an array.
 */
using CoreFoundation;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFoundation
{
    public static class Shaders {

        static Dictionary<string, Shader> shaderMap = new Dictionary<string, Shader>();

        public static Shader Find(string name) {
            Shader shader = null;
            shaderMap.TryGetValue(name, out shader);
            if (shader != null) {
                return shader;
            }

            shader = Shader.Find(name);
            if (shader != null) {
                shaderMap.Add(shader.name, shader);
            }
            return shader;
        }

        /// <summary>
        /// Skips shaders whose name is already cached, so an earlier entry is never replaced; the
        /// array overload behaves the same way.
        /// </summary>
        public static void Cache(List<Shader> shaders) {
            for (int i = 0; i < shaders.Count; ++i) {
                Shader shader = shaders[i];
                if (shaderMap.ContainsKey(shader.name)) {
                    continue;
                }

                shaderMap.Add(shader.name, shader);
            }
        }

        public static void Cache(Shader[] shaders) {
            for (int i = 0; i < shaders.Length; ++i) {
                Shader shader = shaders[i];
                if (shaderMap.ContainsKey(shader.name)) {
                    continue;
                }

                shaderMap.Add(shader.name, shader);
            }
        }

        /// <summary>
        /// After clearing, Find falls back to Shader.Find again for each name.
        /// </summary>
        public static void CleanCache() {
            shaderMap.Clear();
        }
    }
}
