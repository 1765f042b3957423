/*
 * Snapshots the renderer's property block when play starts and, on stop, writes back only the
 * properties listed in propertyDatas. Other entries in the current block are left as they are. The
 * renderer is looked up fresh on every call, with nothing cached between calls. Colors whose four
 * components are all zero are skipped. Range and Float are both copied as floats, and other types
 * are ignored. An empty snapshot means nothing is restored.
 */
using System;
using UnityEngine;
using Director;
using CoreFoundation.Variables;

namespace DirectorLibrary
{
    /// <summary>
    /// 镜像材质数据，即在播放开始记住播放前物件的材质数据，然后在播放完成后恢复.优化选项无效，每次播放开始都会缓存材质数据
    /// </summary>
    [AddComponentMenu("")]
    [DirectorGraph("Renderer/Material Mirror", typeof(DirectorActorTrack))]
    public class MaterialDataMirror : DirectorAction
    {
        [Serializable]
        public class PropertyDataPair
        {
            [SerializeField]
            public string name;
            [SerializeField]
            public MaterialModifier.PropertyType type;
        }


        [SerializeField]
        [HideInInspector]
        private PropertyDataPair[] propertyDatas = new PropertyDataPair[0];

        [SerializeField]
        private string baseOnShaderName = string.Empty;

        private MaterialPropertyBlock cachePropertyBlock;

        protected override void OnPlay()
        {
            Renderer rend;

            if (GetRenderer(out rend))
            {
                // 缓存
                if (cachePropertyBlock == null)
                {
                    cachePropertyBlock = new MaterialPropertyBlock();
                }

                // Cleared first so entries from a previous play cannot leak into this snapshot.
                cachePropertyBlock.Clear();

                rend.GetPropertyBlock(cachePropertyBlock);
            }

            base.OnPlay();
        }

        protected override void OnStop()
        {
            base.OnStop();
            Renderer rend;
            // An empty snapshot means the renderer had no block at play, and the current block is
            // left untouched.
            if(cachePropertyBlock != null && !cachePropertyBlock.isEmpty)
            {
                // 恢复
                if (GetRenderer(out rend))
                {
                    // Reading the live block into a new one keeps properties that are not listed,
                    // changing only the listed names.
                    MaterialPropertyBlock block = new MaterialPropertyBlock();
                    rend.GetPropertyBlock(block);

                    for(int i = 0; i < propertyDatas.Length; ++i)
                    {
                        CopyProperty(propertyDatas[i], block, cachePropertyBlock);
                    }

                    rend.SetPropertyBlock(block);
                }
            }
        }

        private void CopyProperty(PropertyDataPair data, MaterialPropertyBlock dest, MaterialPropertyBlock src)
        {
            if (dest == null || src == null || data == null)
                return;

            switch (data.type)
            {
                case MaterialModifier.PropertyType.Color:
                    {
                        Vector4 color = src.GetVector(data.name);

                        // 全部为零则视为空值
                        if (color.x != 0 || color.y != 0 || color.z != 0 || color.w != 0)
                        {
                            // Set as a color rather than a vector, so the engine applies color
                            // space conversion.
                            dest.SetColor(data.name, color);
                        }
                    }
                    break;
                case MaterialModifier.PropertyType.Vector:
                    // Unlike colors, vectors are copied whatever value the snapshot returns, with
                    // no zero check.
                    dest.SetVector(data.name, src.GetVector(data.name));
                    break;
                case MaterialModifier.PropertyType.Range:
                // Range properties fall through and are handled as floats.
                case MaterialModifier.PropertyType.Float:
                    dest.SetFloat(data.name, src.GetFloat(data.name));
                    break;
                case MaterialModifier.PropertyType.Texture:
                    dest.SetTexture(data.name, src.GetTexture(data.name));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns false with render set to null when there is no Target or it has no Renderer.
        /// </summary>
        protected bool GetRenderer(out Renderer render)
        {
            render = null;
            if (Target == null)
                return false;

            render = Target.GetComponent<Renderer>();
            if (render == null)
                return false;
            return true;
        }
    }
}
