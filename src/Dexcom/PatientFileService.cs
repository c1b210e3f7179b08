using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MonitorCommon.Data;

namespace MonitorCommon.Dexcom {
    /// <summary>
    /// Tells which patient files were updated since it was last asked.
    /// </summary>
    public class PatientFileService {
        private static PatientFileService _instance;

        private DateTime _lastCall = DateTime.MinValue;

        private PatientFileService() {
        }

        public static PatientFileService GetPatientFileService() {
            if (_instance == null) {
                _instance = new PatientFileService();
            }
            return _instance;
        }

        /// <summary>
        /// The patient files written after the previous call; the first call gives them all.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<PatientFile> GetNewlyPatientFiles() {
            var previousCall = _lastCall;
            _lastCall = DateTime.UtcNow;
            return DexcomUtils.GetPatientFiles().Where(file => file.DataLastUpdate > previousCall).ToList();
        }
    }
}
