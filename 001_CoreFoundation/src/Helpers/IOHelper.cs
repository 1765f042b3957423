using System.IO;
using System.Text;
using UnityEngine;

namespace CoreFoundation.Helpers
{
    /// <summary>
    /// 路径与文件辅助。路径统一使用'/'分隔；Builtin为StreamingAssets，External为持久化目录，Temp为临时缓存目录。
    /// </summary>
    public static class IOHelper
    {
        /// <summary>
        /// "Levels/Forest.unity" gives "Forest".
        /// </summary>
        public static string GetFileNameWithoutExt(string path)
        {
            return GetPathWithoutExt(GetFileName(path));
        }

        /// <summary>
        /// "Prefabs/Hero.prefab" gives "Prefabs/Hero"; a dot in a folder name is kept.
        /// </summary>
        public static string GetPathWithoutExt(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            path = AdjustPath(path);
            int dot = path.LastIndexOf('.');
            return dot > path.LastIndexOf('/') ? path.Substring(0, dot) : path;
        }

        /// <summary>
        /// The last part of a path or URL, e.g. "a.bundle" from "http://host/bundles/a.bundle".
        /// </summary>
        public static string GetFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            path = AdjustPath(path);
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// The part before the last '/', or an empty string when there is none.
        /// </summary>
        public static string GetDirectory(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            path = AdjustPath(path);
            int slash = path.LastIndexOf('/');
            return slash < 0 ? string.Empty : path.Substring(0, slash);
        }

        /// <summary>
        /// Joins two parts of a path or URL with exactly one '/'.
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1))
            {
                return AdjustPath(path2);
            }

            if (string.IsNullOrEmpty(path2))
            {
                return AdjustPath(path1);
            }

            return AdjustPath(path1).TrimEnd('/') + "/" + AdjustPath(path2).TrimStart('/');
        }

        /// <summary>
        /// 将'\'换为'/'
        /// </summary>
        public static string AdjustPath(this string path)
        {
            return path == null ? null : path.Replace('\\', '/');
        }

        /// <summary>
        /// 远程地址必须使用'/'
        /// </summary>
        public static string AdjustUrl(string url)
        {
            return AdjustPath(url);
        }

        public static string BuiltinPath(string name)
        {
            return Combine(Application.streamingAssetsPath, name);
        }

        public static string BuiltinUrl(string name)
        {
            return ToUrl(BuiltinPath(name));
        }

        public static string ExternalPath(string name)
        {
            return Combine(Application.persistentDataPath, name);
        }

        public static string ExternalUrl(string name)
        {
            return ToUrl(ExternalPath(name));
        }

        public static string TempPath(string name)
        {
            return Combine(Application.temporaryCachePath, name);
        }

        /// <summary>
        /// For a file path (its last part has an extension) the parent directory is created, for
        /// any other path the directory itself.
        /// </summary>
        public static void CreateDirectory(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            string directory = Path.HasExtension(GetFileName(path)) ? GetDirectory(path) : AdjustPath(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Deletes the empty folders under path, then path itself when it is left empty.
        /// </summary>
        public static void DeleteEmptyDirectory(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }

            string[] directories = Directory.GetDirectories(path);
            for (int i = 0; i < directories.Length; i++)
            {
                DeleteEmptyDirectory(directories[i]);
            }

            if (Directory.GetFileSystemEntries(path).Length == 0)
            {
                Directory.Delete(path);
            }
        }

        /// <summary>
        /// A hash that is the same in every run (32-bit FNV-1a over the UTF-8 bytes of the path,
        /// lower-cased with '/' separators), so ids built from it can be stored.
        /// </summary>
        public static int PathHashCode(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return 0;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(AdjustPath(path).ToLowerInvariant());
            uint hash = 2166136261;
            for (int i = 0; i < bytes.Length; i++)
            {
                hash ^= bytes[i];
                hash *= 16777619;
            }

            return unchecked((int)hash);
        }

        public static byte[] ReadAllBytes(string path)
        {
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public static string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// An absolute file path as a "file://" URL; a path that already is a URL is kept.
        /// </summary>
        private static string ToUrl(string path)
        {
            if (StringHelper.CheckIsUrl(path))
            {
                return path;
            }

            return "file://" + path;
        }
    }
}
