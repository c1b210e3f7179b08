/*
 * Turns file system events in the patient data folder into entries in the shared Queue. Start
 * creates a FileSystemWatcher for AppData files. Each created, changed or deleted event adds an
 * Element keyed by file name and stamps the queue's LastEvent. Both steps run while holding a lock
 * on the queue object.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using log4net;
using MonitorCommon.Dexcom;
using MonitorCommon.Xml;

namespace MonitorCommon.FileObserver {
    public class Observer {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Observer));

        private static Observer _instance;

        private readonly Queue _queue;

        private FileSystemWatcher _watcher;

        private Observer() {
            _queue = Queue.Instance;
                     
        }

        public static Observer Instance {
            get {
                if (_instance == null) {
                    _instance = new Observer();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Watches only AppData files, so changes to context files raise nothing. Throws if the
        /// patient data folder cannot be found. A second call disposes the watcher of the first.
        /// </summary>
        public void Start() {
            Log.Info("Start watching...");
            if (_watcher != null) {
                _watcher.Dispose();
            }
            var watcher = new FileSystemWatcher(DexcomUtils.GetPatientDataFolder().FullName) {
                Filter = "*.Patient.AppData.xml"
            };
            watcher.EnableRaisingEvents = true;
            // 65536 bytes is the largest buffer the watcher accepts, letting the most events pile
            // up before it overflows.
            watcher.InternalBufferSize = 65536;
            watcher.Created += FileChanged;
            watcher.Changed += FileChanged;
            watcher.Deleted += FileChanged;
            _watcher = watcher;
          
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void FileChanged(object source, FileSystemEventArgs e) {
            try {
                lock (_queue) {
                    // A later event for the same file replaces the earlier one, so only the latest
                    // change type per name is kept.
                    _queue.Add(new Element(e.Name, e.ChangeType));
                    // Local time of the latest event, set inside the same lock as the add.
                    _queue.LastEvent = DateTime.Now;
                }

            } catch (Exception ex) {
                Log.Error("Can't process patient data file", ex);
            }
        }

    }
}
