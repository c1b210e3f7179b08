using System;
using System.Drawing;
using System.Windows.Forms;
using MonitorCommon;

namespace MonitorExample {
    /// <summary>
    /// The tray icon with its context menu.
    /// </summary>
    public class ExampleTrayIcon : ActOneTrayIcon {
        private readonly ActOneDashboard _dashboard;

        public ExampleTrayIcon(ActOneForm form, ActOneDashboard dashboard) : base("MonitorCommon example") {
            _dashboard = dashboard;
            var menu = new ContextMenuStrip();
            menu.Items.Add("Dashboard", null, (sender, e) => form.OpenDashboard());
            menu.Items.Add("Show notifications", null, (sender, e) => form.ShowNotifications());
            menu.Items.Add("Restart studio", null, (sender, e) => form.RestartStudio());
            menu.Items.Add("Exit", null, Exit);
            TrayIcon = new NotifyIcon {Icon = SystemIcons.Information, Text = Title, ContextMenuStrip = menu, Visible = true};
        }

        /// <summary>
        /// Lets the dashboard really close first, since a dashboard that only hides cancels the exit.
        /// </summary>
        protected override void Exit(object sender, EventArgs e) {
            _dashboard.IsPreventDispose = false;
            base.Exit(sender, e);
        }
    }
}
