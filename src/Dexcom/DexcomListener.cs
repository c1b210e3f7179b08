/*
 * Polls the device's connection state on a schedule and raises OnDeviceStatusChange when it flips.
 * StartMonitor records a first state. The scheduler then calls UpdateState every MonitorTimeout
 * seconds, which compares the Connected flag of the new snapshot with the previous one.
 * DefaultCheckDexcom is the stock handler: it announces attach or removal in a balloon tip and, on
 * attach, launches the studio if it is installed and not running.
 */
using System;
using ComLib.Extensions;
using ComLib.Scheduling;
using System.Threading;
using MonitorCommon.Monitor;
using log4net;

namespace MonitorCommon.Dexcom {
    public class DexcomListener{
        private static readonly ILog Log = LogManager.GetLogger(typeof(DexcomListener));

        public delegate void OnDevice(bool attached);

        public event OnDevice OnDeviceStatusChange;

        public void StartMonitor() {
            // The initial state is set before scheduling, so a device already present at start
            // raises no event.
            _state = GetState();
            Scheduler.Schedule("Device state", new Trigger().Every(Properties.Settings.Default.MonitorTimeout.Seconds()), UpdateState);
        }


        private void UpdateState() {
            try {
                var previousState = _state;
                _state = GetState();
                // Only a change of Connected raises the event. Changes in DexcomInstalled or
                // DexcomRun alone do not.
                if (previousState == null || previousState.Result.Connected == _state.Result.Connected)
                    return;

                Log.Debug("Device status changed: " + _state);
                OnDeviceStatusChange(_state.Result.Connected);
            } catch(Exception e) {
                // Errors from detection or from handlers are logged here and not passed back to
                // the scheduler.
                Log.Error("Monitor error", e);
            }
        }

        private static MonitorState GetState() {
            return new MonitorState() {
                Result = UsbDetector.DetectConnectedDevice(),
                DexcomInstalled = DexcomLauncher.IsDexcomInstalled(),
                DexcomRun = DexcomLauncher.IsStarted()
            };
        }

        #region fields

        /// <summary>
        /// Volatile, because UpdateState writes it and MonitorState reads it, possibly from
        /// different threads.
        /// </summary>
        private volatile MonitorState _state;

        #endregion

        public MonitorState MonitorState() {
            return _state;
        }

        /// <summary>
        /// Default logic works with tray icon
        /// </summary>
        public static void DefaultCheckDexcom(bool attached, ActOneTrayIcon trayIcon) {
            if (attached) {
                ActOneForm.ShowBalloonTip(Properties.Resources.DeviceAttached, System.Windows.Forms.ToolTipIcon.Info);
            } else {
                ActOneForm.ShowBalloonTip(Properties.Resources.DeviceRemove, System.Windows.Forms.ToolTipIcon.Info);
                return;
            }

            if (!DexcomLauncher.IsDexcomInstalled()) {
                return;
            }
            if (DexcomLauncher.IsStarted()) {
                ActOneForm.ShowBalloonTip(Properties.Resources.DexcomStarted, System.Windows.Forms.ToolTipIcon.Info);
            } else {
                // StartDexcom's result is not used. IsStarted is checked again right after, so a
                // process that has already exited counts as a failure.
                DexcomLauncher.StartDexcom();
                if (DexcomLauncher.IsStarted()){
                    ActOneForm.ShowBalloonTip(Properties.Resources.DexcomStarting, System.Windows.Forms.ToolTipIcon.Info);
                } else{
                    ActOneForm.ShowBalloonTip(Properties.Resources.DexcomLaunchFailed, System.Windows.Forms.ToolTipIcon.Error);
                }
            }
        }
    }
}
