namespace MonitorCommon.Monitor {
    /// <summary>
    /// One poll of the receiver and the studio.
    /// </summary>
    public class MonitorState {
        public UsbDetector.DetectResult Result { get; set; }
        public bool DexcomInstalled { get; set; }
        public bool DexcomRun { get; set; }

        /// <summary>
        /// Short enough for a tray icon's text, which takes at most 63 characters.
        /// </summary>
        public override string ToString() {
            var studio = !DexcomInstalled ? "not installed" : DexcomRun ? "running" : "not running";
            return "Receiver " + (Result.Connected ? "attached" : "not attached") + ", studio " + studio;
        }
    }
}
