/*
 * Finds, starts and restarts the studio program. Its install location is read from the local
 * machine registry, and running instances are found by process name. The studio's .config file,
 * next to its executable, gives the data folder, with a fallback under the system drive root, and
 * patient data lives in its PatientData subfolder. Most lookups log errors and return null or
 * false rather than throwing.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using log4net;
using Microsoft.Win32;
using MonitorCommon.Data;
using System.Runtime.CompilerServices;
using System.Linq;

namespace MonitorCommon.Dexcom {
    public class DexcomLauncher {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DexcomLauncher));
        protected static readonly string DEXCOM_UNINSTALL_KEY = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{81F3D19D-A380-45A1-9D19-C689139CE007}";
        /// <summary>
        /// The process name has no extension, as Process.GetProcessesByName expects.
        /// </summary>
        protected static readonly string DEXCOM_PROCESS_NAME = "Dexcom.Studio";
        protected static readonly string DEXCOM_LOCATION_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\22562F2B45DF46F43AFB23309FEF1AD9";
        protected static readonly string DEXCOM_LOCATION_PROPERTY = "34482E9BE3C0B6140A4335099A8F0B4E";

        /// <summary>
        /// Returns false when the studio already runs, when starting throws or gives no process, or
        /// when the new process has already exited.
        /// </summary>
        public static bool StartDexcom() {
            Log.Info("Starting Dexcom ...");
            if (IsStarted()) {
                Log.Warn("Dexcom is already started");
                return false;
            }
            try {
                var path = GetDexcomPath();
                // Disposing the Process object only releases its handle. The started program keeps
                // running.
                using (var process = Process.Start(path)) {
                    if (process == null){
                        Log.Error("Can't start process by location '" + path + "'");
                        return false;
                    } else
                    if (process.HasExited){
                        Log.Error("Dexcom process exited");
                        return false;
                    }
                }
                return true;
            } catch (Exception e) {
                Log.Error("Can't launch dexcom", e);
                return false;
            }
        }

        /// <summary>
        /// True if any process with that name runs on this machine.
        /// </summary>
        public static bool IsStarted() {
            return Process.GetProcessesByName(DEXCOM_PROCESS_NAME).Length > 0;
        }

        /// <summary>
        /// Synchronized on the type, so two restarts cannot interleave their kills and starts.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void RestartStudio() {
            var processesByName = Process.GetProcessesByName(DEXCOM_PROCESS_NAME);
            // All instances are killed first, then each is given up to 5000 ms to exit, so
            // StartDexcom's IsStarted check finds no old instance. If one outlives the wait,
            // StartDexcom returns false and no new instance starts.
            processesByName.ToList().ForEach(process => process.Kill());
            processesByName.ToList().ForEach(process => process.WaitForExit(5000));
            StartDexcom();
        }

        protected static DirectoryInfo GetDexcomDataFolder() {
            string folderPath = null;
            var cfg = GetDexcomConfiguration();

            if (cfg != null && cfg.AppSettings.Settings["DexComApplicationFolder"] != null) {
                folderPath = cfg.AppSettings.Settings["DexComApplicationFolder"].Value;
            }
            // The configured folder is used only if it exists. Otherwise the code falls back to a
            // DexCom folder at the root of the system drive. Example: with Windows on C:, the
            // result is C:\DexCom\Dexcom Studio.
            if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath)) {
                folderPath = Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), "DexCom");
            }
            var dataFolder = new DirectoryInfo(folderPath);
            dataFolder = new DirectoryInfo(Path.Combine(dataFolder.FullName, "Dexcom Studio"));

            // Null when the Dexcom Studio subfolder is absent, which callers treat as not found.
            if (!dataFolder.Exists) {
                return null;
            }
            return dataFolder;
        }

        public static DirectoryInfo GetPatientDataFolder() {
            try {
                var dataFolder = GetDexcomDataFolder();
                if (dataFolder == null) {
                    Log.Warn("Can't locate dexcom data folder");
                    return null;
                }
                var patientFolder = new DirectoryInfo(Path.Combine(dataFolder.FullName, "PatientData"));

                if (!patientFolder.Exists) {
                    Log.Warn("Can't locate patient data fodler '" + patientFolder + "'");
                    return null;
                }

                return patientFolder;
            } catch (Exception e) {
                Log.Error("Can't find patient data folder", e);
                return null;
            }
        }

        /// <summary>
        /// Opens the studio executable's own config file, named as its path plus ".config". Any
        /// error is logged and gives null.
        /// </summary>
        protected static Configuration GetDexcomConfiguration() {
            try {
                var configFileMap = new ExeConfigurationFileMap();
                configFileMap.ExeConfigFilename = GetDexcomPath() + ".config";
                return ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
            } catch (Exception e) {
                Log.Error("Can't get dexcom configuration", e);
            }
            return null;
        }

        /// <summary>
        /// Returns the directory of the studio executable. Gives null if the registry has no path
        /// or the file no longer exists.
        /// </summary>
        public static DirectoryInfo GetDexcomStudioPath() {
            try {
                var path = GetDexcomPath();
                if (path == null) {
                    return null;
                }
                var location = new FileInfo(path);
                if (!location.Exists) {
                    return null;
                }
                return location.Directory;

            } catch (Exception e) {
                Log.Error("Dexcom studio not found", e);
                return null;
            }
        }

        /// <summary>
        /// Returns null when the key, the value or the file is absent. Any registry error is logged
        /// and also gives null. Synchronized on the type, since Mono's registry can miss a key that
        /// two threads open at once, as the device monitor and the file watcher do.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string GetDexcomPath() {
            try {
                // The key is opened read-only under HKEY_LOCAL_MACHINE, and the using block
                // disposes it.
                using (var regKey = Registry.LocalMachine.OpenSubKey(DEXCOM_LOCATION_KEY)) {
                    if (regKey == null) {
                        return null;
                    }
                    string path = (string)regKey.GetValue(DEXCOM_LOCATION_PROPERTY);
                    // File.Exists returns false for null, so a missing value also gives null here.
                    if (!System.IO.File.Exists(path)) {
                        return null;
                    }
                    return path;
                }
            } catch (Exception e) {
                Log.Error("Can't get dexcom location", e);
                return null;
            }
        }

        public static bool IsDexcomInstalled() {
            return GetDexcomPath() != null;
        }

        /// <summary>
        /// Makes the same check as IsDexcomInstalled, wrapped in its own catch that logs and
        /// returns false.
        /// </summary>
        public static bool CheckDexcomStudioIsInstalled(){
            try{
                return GetDexcomPath() != null;
            }catch(Exception e){
                Log.Error("", e);
                return false;
            }
        }
    }
}
