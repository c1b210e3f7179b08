/*
 * Subclasses the library's form, dashboard and tray icon so that tests can see what the library
 * hands them. ProduceNotifications records each patient id with its thread, BuildTable counts its
 * calls, and the icon exposes its NotifyIcon. The constructor sets Dashboard, TrayIcon and
 * Singleton, and the accessors cast them back to the test types.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using MonitorCommon.Data;
using MonitorCommon.Dexcom;

namespace MonitorCommon.Tests {
    /// <summary>
    /// A caller's three subclasses, recording what the library hands them.
    /// </summary>
    public class TestForm : ActOneForm {
        /// <summary>
        /// Each patient id handed to ProduceNotifications, with the id of the thread it came on.
        /// </summary>
        public readonly List<KeyValuePair<string, int>> Produced = new List<KeyValuePair<string, int>>();

        public TestForm() {
            Dashboard = new TestDashboard();
            TrayIcon = new TestTrayIcon("Test monitor");
            Singleton = this;
        }

        public DexcomListener Listener {
            get { return Monitor; }
        }

        public TestDashboard TestDashboard {
            get { return (TestDashboard)Dashboard; }
        }

        public TestTrayIcon TestTrayIcon {
            get { return (TestTrayIcon)TrayIcon; }
        }

        public bool WasProduced(string id) {
            // The list is locked the same way the tests lock it, since the watcher thread and the
            // test thread both reach it.
            lock (Produced) {
                return Produced.Exists(pair => pair.Key == id);
            }
        }

        protected override void ProduceNotifications(PatientFile patientFile) {
            lock (Produced) {
                Produced.Add(new KeyValuePair<string, int>(patientFile.Id, Thread.CurrentThread.ManagedThreadId));
            }
        }

        /// <summary>
        /// Only the tray icon is disposed; the dashboard is left as it is.
        /// </summary>
        protected override void Dispose(bool disposing) {
            TrayIcon.Dispose();
        }
    }

    public class TestDashboard : ActOneDashboard {
        public int Builds;

        protected override void BuildTable() {
            Builds++;
        }
    }

    public class TestTrayIcon : ActOneTrayIcon {
        public TestTrayIcon(string title) : base(title) {
            // The icon starts visible, so a test can see Dispose hide it.
            TrayIcon = new NotifyIcon {Icon = System.Drawing.SystemIcons.Information, Text = title, Visible = true};
        }

        public NotifyIcon Icon {
            get { return TrayIcon; }
        }
    }
}
