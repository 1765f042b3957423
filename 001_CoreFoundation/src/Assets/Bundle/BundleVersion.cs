/*
 * Chooses which asset version is active by reading a built-in version file and an external copy,
 * then keeping whichever packs to the larger number. The external copy also wins ties. Version
 * content is dot- or newline-separated: three fields give major.minor.patch, and an optional
 * fourth gives the package mask. ToNumber packs up to three fields into 16-bit slots of a ulong
 * for the comparison. Load must run as a coroutine because it waits on a WWW request. Change can
 * overwrite the result afterwards.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using CoreFoundation;
using CoreFoundation.Helpers;

namespace CoreFoundation.Assets.Bundle
{
    /// <summary>
    /// The version of assets bundles.
    /// </summary>
    public class BundleVersion
    {
        /// <summary>
        /// Stays empty until Load or Change sets it.
        /// </summary>
        private string version = string.Empty;

        /// <summary>
        /// Is -1 before loading. Parsed content without a fourth field yields 0 instead.
        /// </summary>
        private int packageMask = -1;

        private bool external = false;

        /// <summary>
        /// Gets the version.
        /// </summary>
        public string Version { get { return version; } }

        public int PackageMask { get { return packageMask; } }

        /// <summary>
        /// <!--If is external version-->
        /// 判定是否是外部
        /// </summary>
        public bool External { get { return external; } }

        /// <summary>
        /// Load
        /// </summary>
        public IEnumerator Load(string versionPath)
        {
            // The built-in file is read through a URL with WWW, while the external one is read
            // from disk directly.
            string builtInVerUrl = IOHelper.BuiltinUrl(versionPath);
            string builtInVerContent = null;
            {
                WWW www = new WWW(builtInVerUrl);
                yield return www;
                // The BOM is stripped and line endings are normalised before parsing, because the
                // split only recognises '\n'.
                builtInVerContent = StringHelper.TrimBom(www.text, Encoding.UTF8);
                builtInVerContent = StringHelper.AdjustWrap(builtInVerContent);
                www.Dispose();
            }
            if (string.IsNullOrEmpty(builtInVerContent))
            {
                Log.ErrorFormat("Failed to load version file: {0}", builtInVerUrl);
                // Failure is reported to whatever drives the coroutine by yielding
                // CoroutineState.Failed.
                yield return CoroutineState.Failed;
            }
            int builtinPackage = 0;
            string builtinVersion = string.Empty;
            if (!ParseVersionContent(builtInVerContent, out builtinVersion, out builtinPackage))
            {
                Log.ErrorFormat("Failed to parse version file: {0}", builtInVerUrl);
                yield return CoroutineState.Failed;
            }
            int externalPackage = 0;
            string externalVersion = string.Empty;
            // Any exception while reading or parsing the external file, such as a missing file,
            // falls back to version "0.0.0" with package 0. If parsing returns false without
            // throwing, externalVersion stays empty, and ToNumber turns that into 0.
            try
            {
                string externalVerPath = IOHelper.ExternalPath(versionPath);
                string externalVerContent = IOHelper.ReadAllText(externalVerPath);
                externalVerContent = StringHelper.TrimBom(externalVerContent, Encoding.UTF8);
                externalVerContent = StringHelper.AdjustWrap(externalVerContent);
                ParseVersionContent(externalVerContent, out externalVersion, out externalPackage);
            }
            catch (Exception)
            {
                externalVersion = "0.0.0";
                externalPackage = 0;
            }
            ulong builtinNumber = ToNumber(builtinVersion);
            ulong externalNumber = ToNumber(externalVersion);
            // Ties go to the external copy. For example, built-in "0.0.0" with no external file
            // gives 0 <= 0, so external becomes true.
            external = (builtinNumber <= externalNumber);
            version = external ? externalVersion : builtinVersion;
            packageMask = external ? externalPackage : builtinPackage;
        }

        /// <summary>
        /// Change
        /// </summary>
        public void Change(string version, int packageMask, bool external)
        {
            this.version = version;
            this.packageMask = packageMask;
            this.external = external;
        }

        /// <summary>
        /// Convert to number.
        /// </summary>
        public static ulong ToNumber(string version)
        {
            // Null or empty input packs to 0.
            if (version == null || version == string.Empty) return 0UL;
            string[] parts = version.Split(new char[] { '.', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // At most three fields are used, so a fourth package field is ignored.
            int length = Mathf.Min(parts.Length, 3);
            ulong v = 0UL;
            for (int i = 0; i < length; ++i)
            {
                ushort t = 0;
                string p = parts[i];
                // "0" is skipped because t is already 0. Any field that is not a ushort, such as
                // "70000", makes the whole result 0.
                if (p != "0" && !ushort.TryParse(p, out t))
                {
                    Log.Warning("The version number parsing failed: " + version);
                    return 0UL;
                }
                // "1.2.3" packs to (1<<32)|(2<<16)|3 = 4295098371. Fields are right-aligned by
                // count, so "1.2" packs to 65538, the same as "0.1.2".
                v |= ((ulong)t) << ((length - i - 1) * 16);
            }
            return v;
        }

        /// <summary>
        /// GetVersion
        /// </summary>
        public static string GetVersion(string content)
        {
            // Returns only major.minor.patch, or an empty string when parsing fails. The package
            // mask is discarded.
            int pIndex;
            string ver;
            ParseVersionContent(content, out ver, out pIndex);
            return ver;
        }

        /// <summary>
        /// 分析版本内容
        /// </summary>
        private static bool ParseVersionContent(string content, out string result, out int packageMask)
        {
            // The outputs are set first so that a caller sees an empty string and 0 on any
            // failure.
            packageMask = 0;
            result = string.Empty;
            // "1.2.3\n5" splits into 1, 2, 3 and 5, and empty entries are dropped.
            string[] parts = content.Split(new string[] { ".", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3)
            {
                Log.ErrorFormat("Failed to parse version content: {0}", content);
                return false;
            }
            // Only the fourth field is read as the package mask, and any later fields are ignored.
            if (parts.Length > 3)
            {
                string packageLiteral = parts[3];
                if (!int.TryParse(packageLiteral, out packageMask))
                {
                    Log.ErrorFormat("Failed to parse package index: {0}", packageLiteral);
                    return false;
                }
            }
            result = parts[0] + "." + parts[1] + "." + parts[2];
            return true;
        }
    }
}
