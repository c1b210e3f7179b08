using System.Drawing;
using System.Windows.Forms;
using MonitorCommon;

namespace MonitorExample {
    /// <summary>
    /// The tray icon with its context menu.
    /// </summary>
    public class ExampleTrayIcon : ActOneTrayIcon {
        public ExampleTrayIcon(ActOneForm form) : base("MonitorCommon example") {
            var menu = new ContextMenuStrip();
            menu.Items.Add("Dashboard", null, (sender, e) => form.OpenDashboard());
            menu.Items.Add("Show notifications", null, (sender, e) => form.ShowNotifications());
            menu.Items.Add("Restart studio", null, (sender, e) => form.RestartStudio());
            menu.Items.Add("Exit", null, Exit);
            TrayIcon = new NotifyIcon {Icon = SystemIcons.Information, Text = Title, ContextMenuStrip = menu, Visible = true};
        }
    }
}
