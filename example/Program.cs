using System;
using System.Windows.Forms;
using log4net.Config;

namespace MonitorExample {
    public static class Program {
        /// <summary>
        /// Logs to the console, then runs the message loop of the hidden tray form until Exit.
        /// </summary>
        [STAThread]
        public static void Main() {
            BasicConfigurator.Configure();
            var form = new ExampleForm();
            Application.Run();
            form.Dispose();
        }
    }
}
