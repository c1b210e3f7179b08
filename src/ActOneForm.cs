/*
 * Base form that, on construction, starts two background threads: one polls the device through a
 * DexcomListener and one starts the file observer and its worker. Device changes go to
 * DexcomListener.DefaultCheckDexcom with this form's tray icon. Worker changes call the
 * dashboard's UpdateTableData, and file updates go to the subclass's ProduceNotifications.
 * Dashboard and TrayIcon are read only when these events fire, so a subclass must assign them, and
 * Singleton for balloon tips, before the first event.
 */
using System;
using System.Windows.Forms;
using log4net;
using MonitorCommon;
using MonitorCommon.Data;
using System.Threading;
using System.Runtime.CompilerServices;
using MonitorCommon.Dexcom;
using MonitorCommon.FileObserver;
using MonitorCommon.Monitor;

namespace MonitorCommon {
    public abstract class ActOneForm : Form {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(ActOneForm));
        protected static ActOneForm Singleton;
        public delegate void ShowBalloonTipHandler(string message, System.Windows.Forms.ToolTipIcon icon);
        /// <summary>
        /// Public and replaceable. By default it queues the tip on Singleton's tray icon, whose own
        /// timer shows it later.
        /// </summary>
        public static ShowBalloonTipHandler ShowBalloonTip = new ShowBalloonTipHandler(_showBalloonTip);
        protected ActOneDashboard Dashboard;
        protected ActOneTrayIcon TrayIcon;
        protected bool Disposed;
        protected readonly DexcomListener Monitor = new DexcomListener();

        protected ActOneForm() {
            // start monitor
            new Thread(DeviceMonitor) {IsBackground = true}.Start();
            // Background threads do not keep the process alive once the UI has exited.
            new Thread(FileObserver) {IsBackground = true}.Start();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void FileObserver() {
            Observer.Instance.Start();
            Worker.Instance.OnChange += delegate {
                Dashboard.UpdateTableData();
            };
            Worker.Instance.OnFileUpdate += ProduceNotifications;
            Worker.Instance.Start();
        }

        protected void DeviceMonitor() {

            Monitor.OnDeviceStatusChange += attached => DexcomListener.DefaultCheckDexcom(attached, TrayIcon);
            Monitor.StartMonitor();
        }

        protected abstract void ProduceNotifications(PatientFile patientFileList);

        /// <summary>
        /// Synchronized locks on this instance, so calls from several threads run one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ShowNotifications() {
            PatientFileService.GetPatientFileService ().GetNewlyPatientFiles().ForEach(ProduceNotifications);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void OpenDashboard() {
            Dashboard.Show();
            Dashboard.Focus();
        }

        /// <summary>
        /// If the studio is not installed, this shows a message and stops. If it is running, it
        /// asks before killing and relaunching it. Otherwise it starts the studio directly, without
        /// asking.
        /// </summary>
        public void RestartStudio() {
            if (!DexcomLauncher.IsDexcomInstalled()) {
                MessageBox.Show(Properties.Resources.DexcomNotInstalledBody, Properties.Resources.DexcomNotInstalledHeader, MessageBoxButtons.OK);
                return;
            }
            if (DexcomLauncher.IsStarted()) {
                var result = MessageBox.Show(Properties.Resources.Question_RestartStudio, Properties.Resources.ClinicianApplication_RestartStudio_Relaunch, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (result == DialogResult.OK) {
                    DexcomLauncher.RestartStudio();
                }
            } else {
                DexcomLauncher.StartDexcom();
            }
        }

        protected abstract override void Dispose(bool disposing);

        /// <summary>
        /// NotificationTimeout sets the tip's display time, and the tray icon's Title is the tip's
        /// title.
        /// </summary>
        private static void _showBalloonTip(string message, ToolTipIcon type) {
            if (Singleton != null) {
                Singleton.TrayIcon.ScheduleNotification(icon => icon.ShowBalloonTip(Properties.Settings.Default.NotificationTimeout, Singleton.TrayIcon.Title, message, type));
            } else {
                Log.Warn("Balloon tip not shown because TrayIcon is not initialized.");
            }
        }
        
    }
}
