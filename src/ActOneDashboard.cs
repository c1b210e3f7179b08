using System;
using System.Windows.Forms;
using log4net;

namespace MonitorCommon {
    public abstract class ActOneDashboard : Form {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ActOneDashboard));
        public delegate void UpdateTableDataDelegate();
        public readonly UpdateTableDataDelegate UpdateTableData;
        public bool IsPreventDispose { get; set; }

        /// <summary>
        /// While IsPreventDispose is true, closing only hides the window, so the same dashboard can
        /// be reopened. Set it to false before a real close.
        /// </summary>
        protected ActOneDashboard() {
            UpdateTableData = BuildTable;
            IsPreventDispose = true;
            FormClosing += delegate(object sender, FormClosingEventArgs args) {
                args.Cancel = IsPreventDispose;
                Hide();
            };
        }

        protected override void WndProc(ref Message m) {
            const int WM_QUERYENDSESSION = 0x0011;

            // On a session-end query the application exits, and answering 1 lets the session end.
            // The dashboard then closes for real, so its closing handler does not cancel the exit.
            if (m.Msg == WM_QUERYENDSESSION) {
                Log.Debug("Query session ending. Shutdown application.");
                IsPreventDispose = false;
                Application.Exit();
                m.Result = new IntPtr(1);
            } else {
                base.WndProc(ref m);
            }
        }

        protected abstract void BuildTable();

       
    }
}
