using System;
using System.Windows.Forms;
using MonitorCommon;
using MonitorCommon.Dexcom;

namespace MonitorExample {
    /// <summary>
    /// Lists the patient files with the time of their last update.
    /// </summary>
    public class ExampleDashboard : ActOneDashboard {
        private readonly ListBox _patients = new ListBox {Dock = DockStyle.Fill};

        public ExampleDashboard() {
            Text = "Patients";
            Controls.Add(_patients);
            CreateHandle();
            BuildTable();
        }

        /// <summary>
        /// Moves onto the UI thread when the file watcher calls it.
        /// </summary>
        protected override void BuildTable() {
            if (InvokeRequired) {
                BeginInvoke(new Action(BuildTable));
                return;
            }
            _patients.Items.Clear();
            foreach (var patientFile in DexcomUtils.GetPatientFiles()) {
                _patients.Items.Add(patientFile.Id + "    " + patientFile.DataLastUpdate.ToLocalTime());
            }
        }
    }
}
