using System;
using System.Windows.Forms;
using MonitorCommon;
using MonitorCommon.Data;

namespace MonitorExample {
    /// <summary>
    /// The tray form, never shown: a tip for each updated patient, the monitor state in the icon.
    /// </summary>
    public class ExampleForm : ActOneForm {
        public ExampleForm() {
            Dashboard = new ExampleDashboard();
            TrayIcon = new ExampleTrayIcon(this, Dashboard);
            Singleton = this;
            CreateHandle();
            Monitor.OnDeviceStatusChange += attached => BeginInvoke(new Action(() => TrayIcon.SetState(Monitor.MonitorState())));
        }

        protected override void ProduceNotifications(PatientFile patientFile) {
            ShowBalloonTip("Patient " + patientFile.Id + " updated at " + patientFile.DataLastUpdate.ToLocalTime(), ToolTipIcon.Info);
        }

        protected override void Dispose(bool disposing) {
            TrayIcon.Dispose();
            Dashboard.IsPreventDispose = false;
            Dashboard.Close();
        }
    }
}
