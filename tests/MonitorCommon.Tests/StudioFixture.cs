using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace MonitorCommon.Tests {
    /// <summary>
    /// Installs the studio stand-in from stubs/ once, in Mono's registry under MONO_REGISTRY_PATH,
    /// and kills every studio process when the tests are done.
    /// </summary>
    public class StudioFixture : IDisposable {
        public readonly string StudioFolder = Path.Combine(Path.GetTempPath(), "monitorcommon-" + Guid.NewGuid().ToString("N"));
        public readonly string PatientFolder;
        /// <summary>
        /// The one tray form of the run, so that one monitor and one file watcher run.
        /// </summary>
        public readonly TestForm Form;

        public StudioFixture() {
            Dexcom("install", StudioFolder);
            PatientFolder = Path.Combine(StudioFolder, "data", "Dexcom Studio", "PatientData");
            Form = new TestForm();
            Assert.True(WaitFor(() => Form.Listener.MonitorState() != null));
        }

        /// <summary>
        /// Runs stubs/dexcom with the given words.
        /// </summary>
        public static void Dexcom(params string[] words) {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "stubs", "dexcom"))) {
                folder = Path.GetDirectoryName(folder);
            }
            var info = new ProcessStartInfo("sh", "\"" + Path.Combine(folder, "stubs", "dexcom") + "\" \"" + string.Join("\" \"", words) + "\"") {
                UseShellExecute = false
            };
            using (var process = Process.Start(info)) {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// Writes a patient's context and AppData files.
        /// </summary>
        public void WritePatient(string id) {
            WriteFile(id + ".Patient.Context.xml", "<PatientContext Id=\"" + id + "\" />");
            WriteFile(id + ".Patient.AppData.xml", "<PatientAppData Id=\"" + id + "\" />");
        }

        public void WriteFile(string name, string text) {
            File.WriteAllText(Path.Combine(PatientFolder, name), text);
        }

        public static void KillStudio() {
            foreach (var process in Process.GetProcessesByName("Dexcom.Studio")) {
                process.Kill();
                process.WaitForExit(5000);
            }
        }

        /// <summary>
        /// Waits up to the given seconds for the condition.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 20) {
            for (var i = 0; i < seconds * 10 && !condition(); i++) {
                Thread.Sleep(100);
            }
            return condition();
        }

        public void Dispose() {
            Form.Dispose();
            KillStudio();
        }
    }

    [CollectionDefinition("Studio")]
    public class StudioCollection : ICollectionFixture<StudioFixture> {
    }
}
