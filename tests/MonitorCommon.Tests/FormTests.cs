/*
 * Drives the fixture's shared TestForm and some newly built dashboards and icons, and checks what
 * reaches them. A patient file write must reach ProduceNotifications and BuildTable through the
 * file watcher. ShowNotifications, called on the test thread, gives only the files written since
 * its previous call. Because TestForm records a thread id with each patient, a test can tell a
 * call on the watcher thread from one on its own thread.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MonitorCommon.Dexcom;
using Xunit;

namespace MonitorCommon.Tests {
    [Collection("Studio")]
    public class FormTests {
        private readonly StudioFixture _studio;

        public FormTests(StudioFixture studio) {
            _studio = studio;
        }

        [Fact]
        public void PatientFileChange_ReachesFormAndDashboard() {
            // The count is taken before the write, so the later check passes only after a new
            // build.
            var builds = _studio.Form.TestDashboard.Builds;
            var seen = false;
            // Written again until seen, in case the watcher thread had not yet started.
            for (var i = 0; i < 5 && !seen; i++) {
                _studio.WritePatient("watched");
                // The Worker polls once a second and waits 500 ms after the last event, so 4
                // seconds covers one batch. Five tries give about 20 seconds in all.
                seen = StudioFixture.WaitFor(() => _studio.Form.WasProduced("watched"), 4);
            }
            Assert.True(seen);
            Assert.True(StudioFixture.WaitFor(() => _studio.Form.TestDashboard.Builds > builds));
        }

        [Fact]
        public void ShowNotifications_GivesOnlyFilesUpdatedSinceLastCall() {
            var thread = Thread.CurrentThread.ManagedThreadId;
            // The first call uses up whatever is already newer, so the second call should give
            // only the file written after it.
            _studio.Form.ShowNotifications();
            // File times come from the kernel's coarser clock.
            Thread.Sleep(100);
            _studio.WritePatient("shown");
            int before;
            // Produced is locked while it is read, because the watcher thread can add to it during
            // the write.
            lock (_studio.Form.Produced) {
                before = _studio.Form.Produced.Count;
            }
            _studio.Form.ShowNotifications();
            lock (_studio.Form.Produced) {
                // Skip(before) drops earlier entries. The thread filter drops the entry that the
                // watcher thread adds for the same write, leaving only what ShowNotifications gave
                // on this thread.
                var produced = _studio.Form.Produced.Skip(before).Where(pair => pair.Value == thread).Select(pair => pair.Key);
                Assert.Equal(new[] {"shown"}, produced);
            }
        }

        [Fact]
        public void Dashboard_ClosingHidesWhilePreventDispose() {
            var dashboard = new TestDashboard();
            dashboard.Show();
            // A new dashboard has IsPreventDispose set, so Close only hides it. Once the flag is
            // cleared, Close disposes it.
            dashboard.Close();
            Assert.False(dashboard.Visible);
            Assert.False(dashboard.IsDisposed);
            dashboard.IsPreventDispose = false;
            dashboard.Close();
            Assert.True(dashboard.IsDisposed);
        }

        [Fact]
        public void FormDisposedAsComponent_DisposesItsTrayIcon() {
            var form = new TestForm();
            ((IDisposable)form).Dispose();
            Assert.False(form.TestTrayIcon.Icon.Visible);
        }

        [Fact]
        public void ScheduledTip_RunsOnTheIcon() {
            var trayIcon = new TestTrayIcon("Balloon");
            NotifyIcon shownOn = null;
            // The scheduling thread ends at once. The tip still fires, because Scheduler's timers
            // run on the thread pool.
            var scheduler = new Thread(() => trayIcon.ScheduleNotification(icon => shownOn = icon));
            scheduler.Start();
            scheduler.Join();
            // This thread's messages are pumped for up to 100 rounds of 100 ms, so that a callback
            // posted to it can run.
            for (var i = 0; i < 100 && shownOn == null; i++) {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            Assert.Same(trayIcon.Icon, shownOn);
            trayIcon.Dispose();
        }

        [Fact]
        public void TrayIcon_ShowsStateAndHidesOnDispose() {
            var trayIcon = new TestTrayIcon("State");
            var state = _studio.Form.Listener.MonitorState();
            trayIcon.SetState(state);
            // The icon text is the state's ToString, which is kept short enough for a tray icon.
            Assert.Equal(state.ToString(), trayIcon.Icon.Text);
            trayIcon.Dispose();
            Assert.False(trayIcon.Icon.Visible);
        }

        [Fact]
        public void RestartStudio_StartsThenRestarts() {
            // The studio is killed first, so RestartStudio has to start it from nothing.
            StudioFixture.KillStudio();
            _studio.Form.RestartStudio();
            Assert.True(DexcomLauncher.IsStarted());
            // While the studio runs, StartDexcom declines and returns false.
            Assert.False(DexcomLauncher.StartDexcom());
            var before = Process.GetProcessesByName("Dexcom.Studio").Single().Id;
            DexcomLauncher.RestartStudio();
            // A different process id shows that the old studio was ended and a new one started.
            Assert.NotEqual(before, Process.GetProcessesByName("Dexcom.Studio").Single().Id);
            StudioFixture.KillStudio();
        }
    }
}
