// Stand-in for the Unity engine's Material and MaterialPropertyBlock (UnityEngine): hold the shader values set on them,
// so that they can be read back; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Stand-in only: the named values of a material or a property block. Colours are kept as vectors.</summary>
    internal sealed class ShaderProperties
    {
        public readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        public readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public bool isEmpty
        {
            get { return floats.Count == 0 && vectors.Count == 0 && textures.Count == 0; }
        }

        public void Clear()
        {
            floats.Clear();
            vectors.Clear();
            textures.Clear();
        }

        public void CopyFrom(ShaderProperties other)
        {
            if (ReferenceEquals(other, this))
            {
                return;
            }

            Clear();
            foreach (var pair in other.floats) floats[pair.Key] = pair.Value;
            foreach (var pair in other.vectors) vectors[pair.Key] = pair.Value;
            foreach (var pair in other.textures) textures[pair.Key] = pair.Value;
        }

        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        public Vector4 GetVector(string name)
        {
            Vector4 value;
            return vectors.TryGetValue(name, out value) ? value : Vector4.zero;
        }

        public Texture GetTexture(string name)
        {
            Texture value;
            return textures.TryGetValue(name, out value) ? value : null;
        }
    }

    public partial class Material : Object
    {
        private ShaderProperties properties = new ShaderProperties();
        private HashSet<string> keywords = new HashSet<string>();
        private Dictionary<string, string> tags = new Dictionary<string, string>();
        // The material that owns the collections above; a field-by-field clone takes its own copies on first use.
        private Material owner;

        public Material(Shader shader)
        {
            this.shader = shader;
            this.owner = this;
        }

        public Material(Material source)
        {
            this.owner = this;
            this.name = source.name;
            this.shader = source.shader;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        private ShaderProperties Properties
        {
            get { Own(); return properties; }
        }

        private void Own()
        {
            if (!ReferenceEquals(owner, this))
            {
                ShaderProperties copy = new ShaderProperties();
                copy.CopyFrom(properties);
                properties = copy;
                keywords = new HashSet<string>(keywords);
                tags = new Dictionary<string, string>(tags);
                owner = this;
            }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { Vector4 st = MainTextureST; return new Vector2(st.z, st.w); }
            set { Vector4 st = MainTextureST; SetVector("_MainTex_ST", new Vector4(st.x, st.y, value.x, value.y)); }
        }

        public Vector2 mainTextureScale
        {
            get { Vector4 st = MainTextureST; return new Vector2(st.x, st.y); }
            set { Vector4 st = MainTextureST; SetVector("_MainTex_ST", new Vector4(value.x, value.y, st.z, st.w)); }
        }

        private Vector4 MainTextureST
        {
            get { return Properties.vectors.ContainsKey("_MainTex_ST") ? Properties.vectors["_MainTex_ST"] : new Vector4(1f, 1f, 0f, 0f); }
        }

        public void SetFloat(string name, float value) { Properties.floats[name] = value; }

        public float GetFloat(string name) { return Properties.GetFloat(name); }

        public void SetVector(string name, Vector4 value) { Properties.vectors[name] = value; }

        public Vector4 GetVector(string name) { return Properties.GetVector(name); }

        public void SetColor(string name, Color value) { SetVector(name, value); }

        public Color GetColor(string name) { return GetVector(name); }

        public void SetTexture(string name, Texture value) { Properties.textures[name] = value; }

        public Texture GetTexture(string name) { return Properties.GetTexture(name); }

        public void EnableKeyword(string keyword)
        {
            Own();
            keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            Own();
            keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return keywords.Contains(keyword);
        }

        public void SetOverrideTag(string tag, string value)
        {
            Own();
            tags[tag] = value;
        }

        /// <summary>The tag set by SetOverrideTag; the stand-in's shaders have no tags of their own.</summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "")
        {
            string value;
            // searchFallbacks is ignored. In Unity it widens the lookup to the fallback shaders,
            // but here only the tags set by SetOverrideTag are searched.
            return tags.TryGetValue(tag, out value) ? value : defaultValue;
        }

        public void CopyPropertiesFromMaterial(Material source)
        {
            Properties.CopyFrom(source.Properties);
            keywords = new HashSet<string>(source.keywords);
        }
    }

    public partial class MaterialPropertyBlock
    {
        private readonly ShaderProperties properties = new ShaderProperties();

        public bool isEmpty { get { return properties.isEmpty; } }

        public void Clear() { properties.Clear(); }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            if (other == null) properties.Clear();
            else properties.CopyFrom(other.properties);
        }

        public void SetFloat(string name, float value) { properties.floats[name] = value; }

        public float GetFloat(string name) { return properties.GetFloat(name); }

        public void SetVector(string name, Vector4 value) { properties.vectors[name] = value; }

        public Vector4 GetVector(string name) { return properties.GetVector(name); }

        public void SetColor(string name, Color value) { SetVector(name, value); }

        public void SetTexture(string name, Texture value) { properties.textures[name] = value; }

        public Texture GetTexture(string name) { return properties.GetTexture(name); }
    }
}
