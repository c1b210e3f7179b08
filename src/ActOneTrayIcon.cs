using System;
using System.Collections.Concurrent;
using System.Windows.Forms;
using log4net;
using MonitorCommon.Monitor;

namespace MonitorCommon {
    /// <summary>
    /// Wraps a NotifyIcon that subclasses create. SetState dereferences it, so it must exist first.
    /// </summary>
    public class ActOneTrayIcon : IDisposable {
        public delegate void ScheduleNotificationDelegate();

        protected NotifyIcon TrayIcon;
        public readonly string Title;
        private bool _disposed;
        /// <summary>
        /// Concurrent because tips are enqueued from the monitor and file-watcher threads.
        /// </summary>
        protected ConcurrentQueue<Action<NotifyIcon>> Notifications = new ConcurrentQueue<Action<NotifyIcon>>();
        /// <summary>
        /// Takes one queued tip at a time on the UI thread that made the tray icon, NotificationTimeout
        /// apart, so one tip is not hidden by the next.
        /// </summary>
        private readonly Timer _notificationTimer;

        public ActOneTrayIcon(string title) {
            Title = title;
            _disposed = false;
            _notificationTimer = new Timer {Interval = Properties.Settings.Default.NotificationTimeout};
            _notificationTimer.Tick += ShowNextNotification;
            _notificationTimer.Start();
        }

        /// <summary>
        /// Runs the oldest queued tip on the icon, once the subclass has made it.
        /// </summary>
        private void ShowNextNotification(object sender, EventArgs e) {
            Action<NotifyIcon> action;
            if (TrayIcon != null && Notifications.TryDequeue(out action)) {
                action(TrayIcon);
            }
        }

        public void ScheduleNotification(Action<NotifyIcon> action){
            Notifications.Enqueue(action);
        }

        protected virtual void Exit(object sender, EventArgs e) {
            Application.Exit();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call does nothing. Hiding before disposing removes the icon from the tray at
        /// once.
        /// </summary>
        public void Dispose(bool disposing) {
            if (_disposed)
                return;

            if (disposing) {
                _notificationTimer.Dispose();
            }
            if (disposing && TrayIcon != null) {
                TrayIcon.Visible = false;
                TrayIcon.Dispose();
            }

            _disposed = true;
        }

        public void SetState(MonitorState state) {
            // A null state leaves the tooltip text unchanged.
            if (state != null){
                TrayIcon.Text = state.ToString();
            }
        }

    }
}
