/*
 * Holds the serialized bundle manifest (package root paths, processor and decryptor type names,
 * the Basics and Preloads id arrays, and the bundle and asset records) and builds lookup tables
 * from it at run time. Prepare must run before Initialize, because Prepare computes each
 * BundleInfo's Id and Version and Initialize keys bundleIdDict by that Id. Initialize first
 * normalizes the package paths and creates the processors and decryptors by reflection. It then
 * builds the id, name and original-name tables for bundles, lets each BundleInfo register its
 * assets, and finally resolves each AssetInfo's in-bundle path and dependencies. The Get methods
 * only read those tables and return null when a key is missing.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

using CoreFoundation;
using CoreFoundation.Helpers;

namespace CoreFoundation.Assets.Bundle
{
    [Serializable]
    public class BundleDatabase : ScriptableObject
    {
        public const string Ext = ".bundle";
        public const string RandomBundleName = "";
        public const string DatabaseName = "database";
        /// <summary>
        /// Evaluates to "database.bundle", the database name followed by the bundle extension.
        /// </summary>
        public const string DatabasePath = "database" + Ext;
        public const string VersionPath = "version.txt";

        /// <summary>
        /// Package root folders. BundleInfo.PackageIndex selects one of them, and Initialize
        /// rewrites each non-empty entry in place so that it ends with '/'.
        /// </summary>
        [SerializeField]
        private string[] packagePaths = new string[0];

        /// <summary>
        /// Full type names that Initialize resolves by reflection. A bundle's ProcessorIndex is a
        /// position in this array, and DecryptorIndex works the same way for decryptors.
        /// </summary>
        [SerializeField]
        private string[] processors = new string[0];
        [SerializeField]
        private string[] decryptors = new string[0];

        [SerializeField]
        private int[] basics = new int[0];
        [SerializeField]
        private int[] preloads = new int[0];

        /// <summary>
        /// Serialized bundle and asset records. Their ids are not serialized; they stay -1 until
        /// Prepare computes them.
        /// </summary>
        [SerializeField]
        private BundleInfo[] bundleInfos = new BundleInfo[0];
        [SerializeField]
        private AssetInfo[] assetInfos = new AssetInfo[0];

        /// <summary>
        /// These runtime tables stay null until Initialize runs, so any Get method called earlier
        /// throws on the null dictionary.
        /// </summary>
        private Dictionary<int, BundleInfo> bundleIdDict = null;
        /// <summary>
        /// Maps an asset id to the bundle that lists it. BundleInfo.Initialize fills it, and the
        /// first bundle to claim an id keeps it.
        /// </summary>
        private Dictionary<int, BundleInfo> assetIdDict = null;
        private Dictionary<int, AssetInfo> assetInfoDict = null;

        private Dictionary<string, BundleInfo> bundleNameDict = null;
        /// <summary>
        /// Keyed by each bundle's serialized originalNameHash, not by its Id.
        /// </summary>
        private Dictionary<int, BundleInfo> originalNameDict = null;

        public int[] Basics { get { return basics; } }
        public int[] Preloads { get { return preloads; } }

        public BundleInfo[] BundleInfos { get { return bundleInfos; } }

        public string[] Processors { get { return processors; } }
        /// <summary>
        /// Same length and order as Processors. An entry is null when its type could not be found
        /// or created.
        /// </summary>
        public IBundleProcessor[] IProcessors { get; private set; }

        public string[] Decryptors { get { return decryptors; } }
        public IBundleDecryptor[] IDecryptors { get; private set; }

        /// <summary>
        /// Computes each bundle's Id from its name and parses its version. Without this step every
        /// Id stays -1, and Initialize throws on the second bundle as a duplicate id.
        /// </summary>
        public void Prepare()
        {
            for (int i = 0; i < bundleInfos.Length; i++)
            {
                bundleInfos[i].Prepare();
            }
        }

        public void Initialize()
        {
            for (int i = 0; i < packagePaths.Length; i++)
            {
                string packagePath = packagePaths[i];
                // Null or empty entries are stored back unchanged. Other entries are adjusted and
                // then get a trailing slash: an adjusted "pkg/main" becomes "pkg/main/", while
                // "pkg/main/" is left as is.
                if (!string.IsNullOrEmpty(packagePath))
                {
                    packagePath = IOHelper.AdjustPath(packagePath);

                    int len = packagePath.Length;
                    // len is at least 1 here because empty strings were excluded above.
                    if (packagePath[len - 1] != '/')
                    {
                        packagePath += "/";
                    }
                }
                packagePaths[i] = packagePath;
            }

            List<IBundleProcessor> processorList = new List<IBundleProcessor>();
            for (int i = 0; i < processors.Length; i++)
            {
                string processorName = processors[i];

                Type processorType = ReflectHelper.GetType(processorName);
                IBundleProcessor processor = null;
                if (processorType == null)
                {
                    Log.ErrorFormat("The processor class cannot be found: {0}", processorName);
                }
                else
                {
                    processor = ReflectHelper.Create(processorType) as IBundleProcessor;
                    if (processor == null)
                    {
                        Log.ErrorFormat("The processor class cannot be created: {0}", processorName);
                    }
                }
                // The null is added as well, so positions in the list stay equal to the indices
                // stored in each BundleInfo.
                processorList.Add(processor);
            }
            IProcessors = processorList.ToArray();

            List<IBundleDecryptor> decryptorList = new List<IBundleDecryptor>();
            for (int i = 0; i < decryptors.Length; i++)
            {
                string decryptorName = decryptors[i];

                Type decryptorType = ReflectHelper.GetType(decryptorName);
                IBundleDecryptor decryptor = null;
                if (decryptorType == null)
                {
                    Log.ErrorFormat("The decryptor class cannot be found: {0}", decryptorName);
                }
                else
                {
                    decryptor = ReflectHelper.Create(decryptorType) as IBundleDecryptor;
                    if (decryptor == null)
                    {
                        Log.ErrorFormat("The decryptor class cannot be created: {0}", decryptorName);
                    }
                }
                decryptorList.Add(decryptor);
            }
            IDecryptors = decryptorList.ToArray();

            bundleIdDict = new Dictionary<int, BundleInfo>();
            for (int i = 0; i < bundleInfos.Length; i++)
            {
                BundleInfo bundleInfo = bundleInfos[i];
                // Dictionary.Add throws on a repeated key. The catch replaces that with an error
                // naming both bundles, and Initialize stops there.
                try
                {
                    bundleIdDict.Add(bundleInfo.Id, bundleInfo);
                }
                catch (Exception)
                {
                    string msg = "<{0}> and <{1}> with the same id";
                    BundleInfo info = bundleIdDict[bundleInfo.Id];
                    throw new Exception(string.Format(msg, info.Name, bundleInfo.Name));
                }
            }

            assetIdDict = new Dictionary<int, BundleInfo>();
            bundleNameDict = new Dictionary<string, BundleInfo>();
            originalNameDict = new Dictionary<int, BundleInfo>();

            for (int i = 0; i < bundleInfos.Length; i++)
            {
                // Receives the lists, which hold the same entries in the same order as IProcessors
                // and IDecryptors.
                bundleInfos[i].Initialize(assetIdDict, processorList, decryptorList);

                // Add throws on a duplicate bundle name or original-name hash, and no clearer
                // message is given for these.
                bundleNameDict.Add(bundleInfos[i].Name, bundleInfos[i]);
                originalNameDict.Add(bundleInfos[i].OriginalNameHash, bundleInfos[i]);
            }

            assetInfoDict = new Dictionary<int, AssetInfo>();
            // Every asset is registered before any is initialized, so dependencies resolve
            // whatever their order in the array.
            for (int i = 0; i < assetInfos.Length; i++)
            {
                AssetInfo assetInfo = assetInfos[i];
                // Asset Ids are computed here, unlike bundle Ids, which need the separate Prepare
                // call.
                assetInfo.Prepare();
                try
                {
                    assetInfoDict.Add(assetInfo.Id, assetInfo);
                }
                catch (Exception)
                {
                    string msg = "<{0}> and <{1}> with the same id";
                    AssetInfo info = assetInfoDict[assetInfo.Id];
                    throw new Exception(string.Format(msg, info.AssetPath, assetInfo.AssetPath));
                }
            }

            // This second pass relies on assetIdDict being filled by the bundle loop above.
            for (int i = 0; i < assetInfos.Length; i++)
            {
                AssetInfo assetInfo = assetInfos[i];
                BundleInfo bundleInfo = GetBundleInfoByAssetId(assetInfo.Id);
                // An asset skipped here keeps an empty AssetPathInBundle and null Dependencies.
                if (bundleInfo == null)
                {
                    Log.ErrorFormat("Can not find the bundle info for the asset: {0}", assetInfo.Id);
                    continue;
                }
                // PackageIndex is a byte, so only the upper bound can be exceeded.
                if (bundleInfo.PackageIndex >= packagePaths.Length)
                {
                    Log.ErrorFormat("The packet index is out of range in the package path array: {0}", bundleInfo.Name);
                    continue;
                }

                string packagePath = packagePaths[bundleInfo.PackageIndex];
                assetInfos[i].Initialize(packagePath, assetInfoDict);
            }
        }

        /// <summary>
        /// Each lookup below returns null on a miss rather than throwing.
        /// </summary>
        public BundleInfo GetBundleInfoByBundleId(int bundleId)
        {
            BundleInfo bundleInfo = null;
            if (!bundleIdDict.TryGetValue(bundleId, out bundleInfo))
            {
                return null;
            }
            return bundleInfo;
        }

        public BundleInfo GetBundleInfoByAssetId(int assetId)
        {
            BundleInfo bundleInfo = null;
            if (!assetIdDict.TryGetValue(assetId, out bundleInfo))
            {
                return null;
            }
            return bundleInfo;
        }

        public BundleInfo GetBundleInfoByBundleName(string bundleName)
        {
            BundleInfo bundleInfo = null;
            if (!bundleNameDict.TryGetValue(bundleName, out bundleInfo))
            {
                return null;
            }
            return bundleInfo;
        }

        public BundleInfo GetBundleInfoByOriginalName(int bundleNameHash)
        {
            BundleInfo bundleInfo = null;
            if (!originalNameDict.TryGetValue(bundleNameHash, out bundleInfo))
            {
                return null;
            }
            return bundleInfo;
        }

        public AssetInfo GetAssetInfoByAssetId(int assetId)
        {
            AssetInfo assetInfo = null;
            if (!assetInfoDict.TryGetValue(assetId, out assetInfo))
            {
                return null;
            }
            return assetInfo;
        }

        /// <summary>
        /// Hashes the path with AssetManager.AssetId, the same function AssetInfo.Prepare uses, so
        /// it finds only paths that hash like the serialized assetPath.
        /// </summary>
        public AssetInfo GetAssetInfoByAssetPath(string assetPath)
        {
            int assetId = AssetManager.AssetId(assetPath);

            AssetInfo assetInfo = null;
            if (!assetInfoDict.TryGetValue(assetId, out assetInfo))
            {
                return null;
            }
            return assetInfo;
        }
    }

    [Serializable]
    public class BundleInfo
    {
        [SerializeField]
        private string name = string.Empty;
        [SerializeField]
        private int originalNameHash = 0;
        [SerializeField]
        private byte packageIndex = 0;
        [SerializeField]
        private string version = string.Empty;
        [SerializeField]
        private int size = 0;
        [SerializeField]
        private bool persistent = false;
        [SerializeField]
        private uint crc = 0;
        /// <summary>
        /// -1 means no processor. Any other value indexes BundleDatabase's processor list, and the
        /// sbyte type limits it to 127. Decryptor follows the same rule.
        /// </summary>
        [SerializeField]
        private sbyte processor = -1;
        [SerializeField]
        private sbyte decryptor = -1;
        [SerializeField]
        private BundleLoadMethod loadMethod = BundleLoadMethod.Default;
        [SerializeField]
        private int[] assetIds = new int[0];

        /// <summary>
        /// Set by Prepare from name using AssetManager.AssetId.
        /// </summary>
        private int id = -1;
        private Hash128 hash128;

        private IBundleProcessor bundleProcessor = null;
        private IBundleDecryptor bundleDecryptor = null;

        public int Id { get { return id; } }
        public string Name { get { return name; } }
        public int OriginalNameHash { get { return originalNameHash; } }
        public byte PackageIndex { get { return packageIndex; } }
        /// <summary>
        /// Returns the Hash128 that Prepare parsed, not the version string. Before Prepare it holds
        /// the default value.
        /// </summary>
        public Hash128 Version { get { return hash128; } }
        public int Size { get { return size; } }
        public bool Persistent { get { return persistent; } }
        public uint CRC { get { return crc; } }
        public IBundleProcessor Processor { get { return bundleProcessor; } }
        /// <summary>
        /// Returns the decryptor resolved from DecryptorIndex.
        /// </summary>
        public IBundleDecryptor Encryptor { get { return bundleDecryptor; } }
        public BundleLoadMethod LoadMethod { get { return loadMethod; } }

        public string AbsolutePath { get; set; }
        public string AbsoluteUrl { get; set; }

        public sbyte ProcessorIndex { get { return processor; } }
        public sbyte DecryptorIndex { get { return decryptor; } }
        public int[] AssetIds { get { return assetIds; } }

        /// <summary>
        /// Hashes the path once and then scans assetIds linearly, so the cost grows with the
        /// bundle's asset count.
        /// </summary>
        public bool ContainAsset(string assetPath)
        {
            int assetId = AssetManager.AssetId(assetPath);
            for (int i = 0; i < assetIds.Length; i++)
            {
                if (assetIds[i] == assetId)
                {
                    return true;
                }
            }
            return false;
        }

        internal void Prepare()
        {
            id = AssetManager.AssetId(name);
            hash128 = Hash128.Parse(version);
        }

        /// <summary>
        /// Turns the stored indices into instances. An out-of-range index is logged and leaves the
        /// field null. An in-range entry can itself be null if its type failed to load.
        /// </summary>
        internal void Initialize(Dictionary<int, BundleInfo> assetMap, List<IBundleProcessor> processorList, List<IBundleDecryptor> decryptorList)
        {
            if (processor >= 0)
            {
                if (processor >= processorList.Count)
                {
                    Log.ErrorFormat("The processor data error: {0}", name);
                }
                else
                {
                    bundleProcessor = processorList[processor];
                }
            }
            if (decryptor >= 0)
            {
                if (decryptor >= decryptorList.Count)
                {
                    Log.ErrorFormat("The decryptor data error: {0}", name);
                }
                else
                {
                    bundleDecryptor = decryptorList[decryptor];
                }
            }
            // Registers each asset in the shared map. If another bundle already claimed the id,
            // the error is logged and the earlier claim stays.
            for (int i = 0; i < assetIds.Length; i++)
            {
                int assetId = assetIds[i];
                if (!assetMap.ContainsKey(assetId))
                {
                    assetMap.Add(assetIds[i], this);
                }
                else
                {
                    Log.ErrorFormat("The asset[{0}] already exist: {1}", assetId, name);
                }
            }
        }
    }

    [Serializable]
    public class AssetInfo
    {
        [SerializeField]
        private string assetPath = string.Empty;
        [SerializeField]
        private string assetPathInBundle = string.Empty;
        [SerializeField]
        private int[] dependencies = new int[0];

        /// <summary>
        /// Rebuilt by every Initialize call and null before the first one.
        /// </summary>
        [NonSerialized]
        private AssetInfo[] dependencyInfos = null;

        private int id = -1;
        private string fullAssetPathInBundle = string.Empty;

        public int Id { get { return id; } }
        public string AssetPath { get { return assetPath; } }
        public string AssetPathInBundle { get { return fullAssetPathInBundle; } }
        public AssetInfo[] Dependencies { get { return dependencyInfos; } }

        internal void Prepare()
        {
            id = AssetManager.AssetId(assetPath);
        }

        /// <summary>
        /// With assetPathInBundle empty, rootPath "pkg/" and assetPath "Assets/a.prefab", the
        /// result is IOHelper.Combine("pkg/", "Assets/a.prefab"). A relative assetPathInBundle is
        /// combined the same way, and one starting with "assets" is used unchanged.
        /// </summary>
        internal void Initialize(string rootPath, Dictionary<int, AssetInfo> assetDict)
        {
            if (string.IsNullOrEmpty(assetPathInBundle))
            {
                fullAssetPathInBundle = IOHelper.Combine(rootPath, assetPath);
            }
            else if (!assetPathInBundle.StartsWith("assets"))
            {
                fullAssetPathInBundle = IOHelper.Combine(rootPath, assetPathInBundle);
            }
            else
            {
                fullAssetPathInBundle = assetPathInBundle;
            }

            List<AssetInfo> list = new List<AssetInfo>();
            for (int i = 0; i < dependencies.Length; i++)
            {
                var assetId = dependencies[i];
                AssetInfo assetInfo = null;
                // A missing dependency is logged and dropped, so Dependencies can be shorter than
                // the serialized id array.
                if (!assetDict.TryGetValue(assetId, out assetInfo))
                {
                    Log.ErrorFormat("Asset {0} can not find dependency: {1}", assetPath, assetId);
                    continue;
                }
                list.Add(assetInfo);
            }
            dependencyInfos = list.ToArray();
        }
    }
}
