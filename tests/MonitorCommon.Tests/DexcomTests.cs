/*
 * Checks the Dexcom helpers against the studio install and patient folder that the shared fixture
 * sets up. The tests cover how the registry location gives the studio and patient folders, how
 * patient files are listed, loaded and saved, when an incomplete or unreadable patient gives null
 * or throws, and the byte helpers for compression and packing. All tests use one fixture and one
 * folder, so files that one test writes stay visible to the others.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Microsoft.Win32;
using MonitorCommon.Data;
using MonitorCommon.Dexcom;
using Xunit;

namespace MonitorCommon.Tests {
    /// <summary>
    /// The collection gives this class the same StudioFixture instance as FormTests and
    /// MonitorTests, and xUnit runs the classes of one collection one after another rather than in
    /// parallel.
    /// </summary>
    [Collection("Studio")]
    public class DexcomTests {
        private readonly StudioFixture _studio;

        public DexcomTests(StudioFixture studio) {
            _studio = studio;
        }

        /// <summary>
        /// Reads the registry names that DexcomLauncher keeps to itself.
        /// </summary>
        private class Location : DexcomLauncher {
            /// <summary>
            /// Registry.SetValue takes a key name that starts with its root, so the root is put in
            /// front of the relative key that DexcomLauncher keeps.
            /// </summary>
            public static readonly string Key = @"HKEY_LOCAL_MACHINE\" + DEXCOM_LOCATION_KEY;
            public static readonly string Property = DEXCOM_LOCATION_PROPERTY;
        }

        [Fact]
        public void StudioLocation_FromRegistryAndConfig() {
            Assert.True(DexcomLauncher.IsDexcomInstalled());
            Assert.True(DexcomLauncher.CheckDexcomStudioIsInstalled());
            // Both paths are compared through FullName against the folders that the fixture
            // installed under its temp folder.
            Assert.Equal(_studio.StudioFolder, DexcomLauncher.GetDexcomStudioPath().FullName);
            Assert.Equal(_studio.PatientFolder, DexcomLauncher.GetPatientDataFolder().FullName);
        }

        [Fact]
        public void LocationOfNoFile_IsNotInstalled() {
            // The current location is kept so that the finally block can put it back.
            var path = DexcomLauncher.GetDexcomPath();
            // Adding ".missing" makes the value name a file that does not exist. The asserts show
            // that every install check then fails and that StartDexcom declines to launch.
            Registry.SetValue(Location.Key, Location.Property, path + ".missing");
            try {
                Assert.False(DexcomLauncher.IsDexcomInstalled());
                Assert.False(DexcomLauncher.CheckDexcomStudioIsInstalled());
                Assert.Null(DexcomLauncher.GetDexcomStudioPath());
                Assert.False(DexcomLauncher.StartDexcom());
            } finally {
                // The value is restored even if an assert fails; otherwise every later test in the
                // collection would find no studio.
                Registry.SetValue(Location.Key, Location.Property, path);
            }
        }

        [Fact]
        public void PatientFiles_ListLoadAndSave() {
            // Both the context file and the AppData file are written, because a patient with only
            // one of them is not listed.
            _studio.WritePatient("p9");
            var listed = DexcomUtils.GetPatientFiles().Single(file => file.Id == "p9");
            // The listed data file is the AppData file, named id + ".Patient.AppData.xml" in the
            // patient folder.
            Assert.Equal(Path.Combine(_studio.PatientFolder, "p9.Patient.AppData.xml"), listed.DataFile.FullName);
            Assert.Equal("p9", DexcomUtils.GetPatientFile("p9").Id);
            var written = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(listed.DataFile.FullName, written);
            // The access time is set a day later than the write time, so the next assert shows
            // that DataLastUpdate follows the write time and not the access time.
            File.SetLastAccessTimeUtc(listed.DataFile.FullName, written.AddDays(1));
            Assert.Equal(written, DexcomUtils.GetPatientFile("p9").DataLastUpdate);

            var appData = DexcomUtils.GetAppData("p9", true);
            var context = DexcomUtils.GetPatientContext("p9", true);
            Assert.Equal("p9", appData.Id);
            Assert.Equal("p9", context.Id);

            // The separate folder keeps the first two saves from overwriting the patient's own
            // files.
            var folder = Directory.CreateDirectory(Path.Combine(_studio.StudioFolder, "saved")).FullName;
            DexcomUtils.save(folder, context);
            DexcomUtils.save(folder, appData);
            Assert.Equal(context.getData(), File.ReadAllText(Path.Combine(folder, "p9.Patient.Context.xml")));
            Assert.Equal(appData.getData(), File.ReadAllText(Path.Combine(folder, "p9.Patient.AppData.xml")));
            // The single-argument save writes back into the patient folder, over the listed
            // AppData file.
            DexcomUtils.save(appData);
            Assert.Equal(appData.getData(), File.ReadAllText(listed.DataFile.FullName));
        }

        [Fact]
        public void PatientFiles_IncompleteMissingOrBroken() {
            // With only a context file, the patient is left out of the list and GetPatientFile
            // gives null.
            _studio.WriteFile("lonely.Patient.Context.xml", "<PatientContext Id=\"lonely\" />");
            Assert.DoesNotContain(DexcomUtils.GetPatientFiles(), file => file.Id == "lonely");
            Assert.Null(DexcomUtils.GetPatientFile("lonely"));
            Assert.Null(DexcomUtils.GetAppData("nobody", true));
            Assert.Null(DexcomUtils.GetPatientContext("nobody", true));

            _studio.WriteFile("broken.Patient.Context.xml", "<PatientContext Id=\"broken\" />");
            // AppData XML that is cut short makes GetAppData throw an XmlException instead of
            // returning null.
            _studio.WriteFile("broken.Patient.AppData.xml", "<PatientAppData Id=");
            Assert.Throws<XmlException>(() => DexcomUtils.GetAppData("broken", true));
        }

        [Fact]
        public void DataHelpers_CompressPackAndName() {
            // A run of 1000 identical bytes compresses to far fewer bytes. SharpZipLib's
            // InflaterInputStream then restores exactly the same bytes.
            var data = Encoding.UTF8.GetBytes(new string('a', 1000));
            var compressed = DexcomUtils.CompressData(data);
            Assert.True(compressed.Length < data.Length);
            var inflated = new MemoryStream();
            using (var stream = new InflaterInputStream(new MemoryStream(compressed))) {
                stream.CopyTo(inflated);
            }
            Assert.Equal(data, inflated.ToArray());
            // Null input gives an empty array here, while ConvertArrayToBytes gives null for null
            // input.
            Assert.Empty(DexcomUtils.CompressData(null));

            // Each long packs into 8 bytes, so three give 24, and the second value is read from
            // offset 8.
            var bytes = DexcomUtils.ConvertArrayToBytes(new[] {1L, 2L, 3L});
            Assert.Equal(24, bytes.Length);
            Assert.Equal(2L, BitConverter.ToInt64(bytes, 8));
            Assert.Null(DexcomUtils.ConvertArrayToBytes<long>(null));

            Assert.Equal("42.meta.xml", new PatientInfo {Id = "42"}.GetMetaFileName());
        }
    }
}
