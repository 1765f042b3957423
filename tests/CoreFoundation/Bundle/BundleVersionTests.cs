/*
 * Checks how BundleVersion chooses between the built-in and the external version file, and how it
 * packs version strings into numbers. The Load helper writes both files, steps the Load enumerator
 * by hand with one engine frame per step, and stops early on a CoroutineState. It returns that
 * state's text, or the version, mask and chosen source.
 */
using System.Collections;
using System.IO;
using CoreFoundation;
using CoreFoundation.Assets.Bundle;
using Tests.CoreFoundation.Assets;
using UnityEngine;
using Xunit;

namespace Tests.CoreFoundation.Bundle
{
    /// <summary>The version file of the bundles: built-in (streaming assets) and external (persistent data).</summary>
    public class BundleVersionTests : BundleTest
    {

        [Fact]
        public void LoadTakesTheNewerOfTheBuiltinAndExternalVersionFiles()
        {
            // A leading byte-order mark is tolerated; the external 1.0.2 with mask 3 is newer, so
            // it wins.
            Assert.Equal("1.0.2 3 External", this.Load("\uFEFF1.0.0", "1.0.2\n3"));
            // The built-in 1.2.0 beats the external 1.1.9, and its fourth dotted part gives the
            // mask 5 here.
            Assert.Equal("1.2.0 5 Builtin", this.Load("1.2.0.5", "1.1.9"));
            // On equal versions the external file is chosen.
            Assert.Equal("1.0.0 0 External", this.Load("1.0.0", "1.0.0"));
            // CRLF line ends are accepted, and a missing external file falls back to the built-in
            // one.
            Assert.Equal("1.0.0 2 Builtin", this.Load("1.0.0\r\n2", null));
            // A two-part version in the built-in file ends the load with a "Failed" state.
            Assert.Equal("Failed", this.Load("1.0", "1.0.0"));
        }

        [Fact]
        public void ToNumberPacksSixteenBitsAPartAndGetVersionDropsTheMask()
        {
            // Sixteen bits a part: 1.2.3 gives 4294967296 + 131072 + 3 = 4295098371.
            Assert.Equal((1UL << 32) | (2UL << 16) | 3UL, BundleVersion.ToNumber("1.2.3"));
            Assert.Equal((1UL << 16) | 2UL, BundleVersion.ToNumber("1.2"));
            // A part above 65535 (here 70000) makes the whole number 0, as does an empty string.
            Assert.Equal(0UL, BundleVersion.ToNumber("1.70000.0"));
            Assert.Equal(0UL, BundleVersion.ToNumber(string.Empty));
            Assert.Equal("1.2.3", BundleVersion.GetVersion("1.2.3\n5"));
            Assert.Equal("1.2.3", BundleVersion.GetVersion("1.2.3"));

            BundleVersion version = new BundleVersion();
            version.Change("2.0.0", 4, true);
            Assert.Equal("2.0.0 4 True", version.Version + " " + version.PackageMask + " " + version.External);
        }

        /// <summary>Runs BundleVersion.Load on the player loop up to its first CoroutineState, as the app's runner does.</summary>
        private string Load(string builtin, string external)
        {
            File.WriteAllText(Path.Combine(this.folders.Builtin, "version.txt"), builtin);
            string externalPath = Path.Combine(this.folders.External, "version.txt");
            // Deleted first, so a null external argument really means no file, whatever an earlier
            // call left behind.
            File.Delete(externalPath);
            if (external != null)
            {
                File.WriteAllText(externalPath, external);
            }

            BundleVersion version = new BundleVersion();
            IEnumerator load = version.Load("version.txt");
            while (load.MoveNext())
            {
                // The first CoroutineState yielded is the load's result state, so it is returned
                // at once.
                if (load.Current is CoroutineState)
                {
                    return load.Current.ToString();
                }

                EngineLoop.Frame();
            }

            return version.Version + " " + version.PackageMask + " " + (version.External ? "External" : "Builtin");
        }
    }
}
