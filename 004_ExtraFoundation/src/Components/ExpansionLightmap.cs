/*
 * Carries baked lightmaps and the static child renderers' lightmap assignments with this object,
 * so they can be added on top of whatever scene is loaded. SaveLightData, run from the context
 * menu, snapshots the current lightmaps and each static child renderer's index and scale-offset.
 * Start appends the saved lightmaps after the scene's own and repoints those renderers, and
 * OnDestroy removes the appended entries again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ExtraFoundation.Components {
    [AddComponentMenu("MelvaLio/Extra/Expansion Lightmap")]
    public class ExpansionLightmap : MonoBehaviour {

        [SerializeField]
        private List<Texture2D> lightmapLights = new List<Texture2D>();
        [SerializeField]
        private List<Texture2D> lightmapDirs = new List<Texture2D>();

        /// <summary>
        /// renders, lightmapIndex and lightmapScaleOffset are parallel lists, as are lightmapLights
        /// and lightmapDirs.
        /// </summary>
        [SerializeField]
        private List<Renderer> renders = new List<Renderer>();
        [SerializeField]
        private List<int> lightmapIndex = new List<int>();
        [SerializeField]
        private List<Vector4> lightmapScaleOffset = new List<Vector4>();

        private void OnEnable() {

        }

        private void Start() {
            AddLightData();
        }

        private void OnDestroy() {
            // Drops the lightmaps this component appended; the scene's own ones stay.
            List<LightmapData> datalist = new List<LightmapData>(LightmapSettings.lightmaps);
            // Matching is by light texture, so any entry that shares one of the saved textures is
            // removed.
            datalist.RemoveAll(ldata => lightmapLights.Contains(ldata.lightmapLight));
            LightmapSettings.lightmaps = datalist.ToArray();
        }

        [ContextMenu("Save Light Data")]
        private void SaveLightData() {
            lightmapDirs.Clear();
            lightmapLights.Clear();
            LightmapData[] data = LightmapSettings.lightmaps;
            for (int i = 0; i < data.Length; i++) {
                lightmapDirs.Add(data[i].lightmapDir);
                lightmapLights.Add(data[i].lightmapLight);
            }

            Renderer[] childs = transform.GetComponentsInChildren<Renderer>(true);
            renders.Clear();
            lightmapIndex.Clear();
            lightmapScaleOffset.Clear();
            for (int i = 0; i < childs.Length; i++) {
                // Non-static renderers are left out, so AddLightData never repoints them.
                if (childs[i].gameObject.isStatic) {
                    renders.Add(childs[i]);
                    lightmapIndex.Add(childs[i].lightmapIndex);
                    lightmapScaleOffset.Add(childs[i].lightmapScaleOffset);
                }
            }
        }

        [ContextMenu("Add Light Data")]
        private void AddLightData() {
            LightmapData[] data = LightmapSettings.lightmaps;
            List<LightmapData> datalist = new List<LightmapData>();
            datalist.AddRange(data);

            for (int i = 0; i < lightmapLights.Count; i++) {
                LightmapData ldata = new LightmapData();
                ldata.lightmapLight = lightmapLights[i];
                ldata.lightmapDir = lightmapDirs[i];
                datalist.Add(ldata);
                for (int n = 0; n < lightmapIndex.Count; n++) {
                    if (lightmapIndex[n] == i) {
                        // Saved index i moves past the scene's own lightmaps: with 3 already
                        // loaded, a renderer saved at index 1 now uses 4. Renderers saved with -1
                        // never match.
                        renders[n].lightmapIndex = data.Length + i;
                        renders[n].lightmapScaleOffset = lightmapScaleOffset[n];
                    }
                }
            }
            LightmapSettings.lightmaps = datalist.ToArray();
        }
    }
}
