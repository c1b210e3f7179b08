using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using log4net;
using MonitorCommon.Data;
using MonitorCommon.Dexcom;

namespace MonitorCommon.FileObserver {
    /// <summary>
    /// Lazily created single instance that takes the events out of the shared Queue and raises
    /// them for each patient.
    /// </summary>
    public class Worker {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Worker));
        /// <summary>
        /// How long the queue must stay quiet before its events are taken, so a file that is still
        /// being written is read once it is done.
        /// </summary>
        protected static readonly TimeSpan SETTLE_TIME = TimeSpan.FromMilliseconds(500);

        private static Worker _instance;

        private readonly Queue _queue;

        public delegate void OnChanged();

        public delegate void OnFile(PatientFile patientFile);

        /// <summary>
        /// Raised once after each batch of events.
        /// </summary>
        public event OnChanged OnChange;

        /// <summary>
        /// Raised for each changed patient whose files are both there.
        /// </summary>
        public event OnFile OnFileUpdate;

        private Worker() {
            _queue = Queue.Instance;
        }

        public static Worker Instance {
            get {
                if (_instance == null) {
                    _instance = new Worker();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Never returns: every second it takes the pending events once the queue has settled.
        /// </summary>
        public void Start() {
            Log.Info("Start processing...");
            while (true) {
                Thread.Sleep(1000);
                List<Element> elements;
                lock (_queue) {
                    if (DateTime.Now - _queue.LastEvent < SETTLE_TIME) {
                        continue;
                    }
                    elements = _queue.GetAll();
                    elements.ForEach(_queue.Remove);
                }
                if (elements.Count > 0) {
                    Process(elements);
                }
            }
        }

        private void Process(List<Element> elements) {
            try {
                foreach (var element in elements) {
                    if (element.Type == WatcherChangeTypes.Deleted) {
                        continue;
                    }
                    // The id is the file name before its first '.', as GetPatientFiles takes it.
                    var patientFile = DexcomUtils.GetPatientFile(element.File.Split('.')[0]);
                    if (patientFile != null && OnFileUpdate != null) {
                        OnFileUpdate(patientFile);
                    }
                }
                if (OnChange != null) {
                    OnChange();
                }
            } catch (Exception e) {
                Log.Error("Can't process patient data files", e);
            }
        }
    }
}
