using System;
using log4net;
using Microsoft.Win32;

namespace MonitorCommon.Monitor {
    /// <summary>
    /// Finds a Dexcom receiver among the present instances of the USB serial driver, which Windows
    /// lists in HKLM.
    /// </summary>
    public class UsbDetector {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UsbDetector));
        protected static readonly string USBSER_ENUM_KEY = @"SYSTEM\CurrentControlSet\Services\usbser\Enum";
        /// <summary>
        /// Vendor and product id of the receiver, as they stand in a device instance id.
        /// </summary>
        protected static readonly string DEXCOM_DEVICE_ID = @"VID_22A3&PID_0047";

        public class DetectResult {
            public bool Connected { get; set; }
        }

        /// <summary>
        /// Connected when one of the listed instance ids is the receiver's. A missing key or a
        /// registry error means not connected.
        /// </summary>
        public static DetectResult DetectConnectedDevice() {
            var result = new DetectResult();
            try {
                using (var regKey = Registry.LocalMachine.OpenSubKey(USBSER_ENUM_KEY)) {
                    if (regKey == null) {
                        return result;
                    }
                    foreach (var name in regKey.GetValueNames()) {
                        var id = regKey.GetValue(name) as string;
                        if (id != null && id.IndexOf(DEXCOM_DEVICE_ID, StringComparison.OrdinalIgnoreCase) >= 0) {
                            result.Connected = true;
                        }
                    }
                }
            } catch (Exception e) {
                Log.Error("Can't detect connected device", e);
            }
            return result;
        }
    }
}
