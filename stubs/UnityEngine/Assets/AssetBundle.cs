// Stand-in for the Unity engine's AssetBundle, AssetBundleRequest and AssetBundleCreateRequest (UnityEngine).
// The engine's bundle format can't be read here, so a bundle is the stand-in's own container: a UTF-8 JSON object
//   {"scene": false, "assets": [{"name": "assets/ui/title.txt", "type": "TextAsset", "text": "..."}, ...]}
// "scene" marks a streamed-scene bundle (its assets are not loadable). Each asset has a name (its path in the
// bundle) and a type (a full type name, or an engine type's short name), and its content in one of: "text"
// (a TextAsset's text), "base64" (a TextAsset's bytes) or "json" (an object whose fields fill the asset through
// JsonUtility.FromJsonOverwrite; ScriptableObjects are made with ScriptableObject.CreateInstance). A crc other
// than 0 must equal the CRC-32 of the container's bytes. Asynchronous loads complete at the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        private readonly List<Entry> entries = new List<Entry>();
        private bool unloaded;

        private AssetBundle()
        {
        }

        public bool isStreamedSceneAssetBundle { get; private set; }

        public static AssetBundle LoadFromFile(string path, uint crc = 0)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }

            return LoadFromMemory(File.ReadAllBytes(path), crc);
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc = 0)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            EngineLoop.NextFrame(() =>
            {
                request.assetBundle = LoadFromFile(path, crc);
                request.Complete();
            });
            return request;
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            return LoadFromMemory(binary, 0);
        }

        public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            if (binary == null || binary.Length == 0)
            {
                Debug.LogError("The AssetBundle data is empty.");
                return null;
            }

            if (crc != 0 && System.IO.Hashing.Crc32.HashToUInt32(binary) != crc)
            {
                Debug.LogError("CRC mismatch: the AssetBundle data is corrupted.");
                return null;
            }

            try
            {
                AssetBundle bundle = new AssetBundle();
                using (JsonDocument document = JsonDocument.Parse(binary))
                {
                    JsonElement root = document.RootElement;
                    JsonElement value;
                    bundle.isStreamedSceneAssetBundle = root.TryGetProperty("scene", out value) && value.GetBoolean();
                    foreach (JsonElement asset in root.GetProperty("assets").EnumerateArray())
                    {
                        bundle.entries.Add(new Entry(asset));
                    }
                }

                return bundle;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to decompress the AssetBundle data: " + e.Message);
                return null;
            }
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc = 0)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            EngineLoop.NextFrame(() =>
            {
                request.assetBundle = LoadFromMemory(binary, crc);
                request.Complete();
            });
            return request;
        }

        /// <summary>The asset with the path or the file name (without extension), null if there is none of the type.</summary>
        public Object LoadAsset(string name, Type type)
        {
            foreach (Entry entry in this.Find(type))
            {
                if (entry.Matches(name))
                {
                    return entry.Load();
                }
            }

            return null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)this.LoadAsset(name, typeof(T));
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return this.Request(() => { Object asset = this.LoadAsset(name, type); return asset == null ? new Object[0] : new[] { asset }; });
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return this.LoadAssetAsync(name, typeof(T));
        }

        /// <summary>The asset and its sub-assets: a container asset has none.</summary>
        public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name)
        {
            return this.LoadAssetAsync(name, typeof(Object));
        }

        public Object[] LoadAllAssets()
        {
            return this.LoadAllAssets<Object>();
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            List<T> assets = new List<T>();
            foreach (Entry entry in this.Find(typeof(T)))
            {
                assets.Add((T)entry.Load());
            }

            return assets.ToArray();
        }

        /// <summary>Frees the bundle; with unloadAllLoadedObjects the assets loaded from it are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Entry entry in this.entries)
                {
                    Object loaded;
                    if (entry.loaded != null && entry.loaded.TryGetTarget(out loaded) && loaded != null)
                    {
                        DestroyImmediate(loaded, true);
                    }
                }
            }

            this.unloaded = true;
            DestroyImmediate(this);
        }

        private IEnumerable<Entry> Find(Type type)
        {
            // Unity reports an error when assets are loaded from a streamed-scene bundle; here
            // Find simply yields nothing, so those loads quietly give null or an empty array.
            if (this.unloaded || this.isStreamedSceneAssetBundle)
            {
                yield break;
            }

            foreach (Entry entry in this.entries)
            {
                if (type.IsAssignableFrom(entry.type))
                {
                    yield return entry;
                }
            }
        }

        private AssetBundleRequest Request(Func<Object[]> load)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            EngineLoop.NextFrame(() =>
            {
                request.allAssets = load();
                request.Complete();
            });
            return request;
        }

        /// <summary>One asset of the container; a loaded asset is the same object while something holds it.</summary>
        private sealed class Entry
        {
            private readonly string path;
            private readonly string text;
            private readonly byte[] bytes;
            private readonly string json;
            internal readonly Type type;
            internal WeakReference<Object> loaded;

            internal Entry(JsonElement asset)
            {
                JsonElement value;
                this.path = asset.GetProperty("name").GetString();
                this.type = FindType(asset.TryGetProperty("type", out value) ? value.GetString() : "TextAsset");
                this.text = asset.TryGetProperty("text", out value) ? value.GetString() : null;
                this.bytes = asset.TryGetProperty("base64", out value) ? value.GetBytesFromBase64() : null;
                this.json = asset.TryGetProperty("json", out value) ? value.GetRawText() : null;
            }

            internal bool Matches(string name)
            {
                return string.Equals(name, this.path, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(name, Path.GetFileNameWithoutExtension(this.path), StringComparison.OrdinalIgnoreCase);
            }

            internal Object Load()
            {
                Object asset;
                if (this.loaded != null && this.loaded.TryGetTarget(out asset) && asset != null)
                {
                    return asset;
                }

                if (this.type == typeof(TextAsset))
                {
                    asset = this.bytes != null ? new TextAsset(this.bytes) : new TextAsset(this.text);
                }
                else
                {
                    asset = typeof(ScriptableObject).IsAssignableFrom(this.type)
                        ? ScriptableObject.CreateInstance(this.type)
                        : (Object)Activator.CreateInstance(this.type, true);
                    JsonUtility.FromJsonOverwrite(this.json, asset);
                }

                asset.name = Path.GetFileNameWithoutExtension(this.path);
                this.loaded = new WeakReference<Object>(asset);
                return asset;
            }

            private static Type FindType(string name)
            {
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type found = assembly.GetType(name) ?? assembly.GetType("UnityEngine." + name);
                    if (found != null && typeof(Object).IsAssignableFrom(found))
                    {
                        return found;
                    }
                }

                throw new InvalidDataException("Unknown asset type: " + name);
            }
        }
    }

    public partial class AssetBundleRequest : AsyncOperation
    {
        public Object asset
        {
            get { return this.allAssets != null && this.allAssets.Length > 0 ? this.allAssets[0] : null; }
        }

        public Object[] allAssets { get; internal set; }
    }

    public partial class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }
}
