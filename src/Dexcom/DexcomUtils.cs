/*
 * Loads, saves and lists patient files in the studio's PatientData folder, which is looked up once
 * and then cached. Each patient has two XML files named from its id, a context file and an AppData
 * file. GetPatientFile and GetPatientFiles pair these two files. The load methods parse one of
 * them into PatientContext or PatientAppData, retrying once after a failure. Two byte helpers are
 * also here: deflate compression and packing a struct array into its marshaled bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using log4net;
using MonitorCommon.Data;
using MonitorCommon.Xml;

namespace MonitorCommon.Dexcom {
    public class DexcomUtils {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DexcomUtils));
        /// <summary>
        /// Cached after the first non-null lookup. A null result is looked up again on the next
        /// call.
        /// </summary>
        private static DirectoryInfo _dexcomDataFolder;

        public static DirectoryInfo GetPatientDataFolder() {
            if (_dexcomDataFolder == null) {
                _dexcomDataFolder = DexcomLauncher.GetPatientDataFolder();
            }
            return _dexcomDataFolder;
        }

        /// <summary>
        /// Passing repeate as true allows one retry: a failed load waits 700 ms and calls this
        /// again with false, so a second failure rethrows. Returns null when either file of the
        /// pair is missing.
        /// </summary>
        public static PatientAppData GetAppData(string id, bool repeate) {
            var data = GetPatientFile(id);
            if (data == null) {
                return null;
            }

            var doc = new XmlDocument();
            try {
                doc.Load(data.DataFile.FullName);
            } catch (Exception e) {
                Log.Error("Load xml file fail.", e);
                Thread.Sleep(700);  // wait that it may be release
                if (repeate) {
                    return GetAppData(id, false);
                }
                throw;
            }

            return new PatientAppData(doc);
        }

        /// <summary>
        /// Uses the same one-retry scheme as GetAppData, but without the pause, so the retry
        /// follows the failure at once.
        /// </summary>
        public static PatientContext GetPatientContext(string id, bool repeate) {
            var data = GetPatientFile(id);
            if (data == null) {
                return null;
            }
            var doc = new XmlDocument();
            try {
                doc.Load(data.ContextFile.FullName);
            } catch (Exception e) {
                Log.Error("Load xml file fail.", e);
                if (repeate) {
                    return GetPatientContext(id, false);
                }
                throw;
            }

            return new PatientContext(doc);
        }

        /// <summary>
        /// Overwrites any file with that name in the given folder, or creates it. Example: Id "42"
        /// writes "42.Patient.Context.xml".
        /// </summary>
        public static void save(string folder, PatientContext context)
        {
            var path = Path.Combine(folder, context.Id+".Patient.Context.xml");
            File.WriteAllText(path, context.getData());
        }

        /// <summary>
        /// Saves into the cached patient data folder, so that folder must be found, since FullName
        /// is read from the lookup's result.
        /// </summary>
        public static void save(PatientContext context){
            save(GetPatientDataFolder().FullName, context);
        }

        /// <summary>
        /// Overwrites or creates "&lt;Id&gt;.Patient.AppData.xml" in the given folder.
        /// </summary>
        public static void save(string folder, PatientAppData appData){
            var path = Path.Combine(folder, appData.Id + ".Patient.AppData.xml");
            File.WriteAllText(path, appData.getData());
        }

        public static void save(PatientAppData appData){
            save(GetPatientDataFolder().FullName, appData);
        }

        /// <summary>
        /// Requires the patient data folder to be found. Returns null, with a warning, unless both
        /// files exist.
        /// </summary>
        public static PatientFile GetPatientFile(string id) {
            var contextFile = new FileInfo(Path.Combine(GetPatientDataFolder().FullName, id + ".Patient.Context.xml"));
            var appDataFile = new FileInfo(Path.Combine(GetPatientDataFolder().FullName, id + ".Patient.AppData.xml"));
            // Read before the existence check. This is write time, as GetPatientFiles takes it.
            var lastdate = appDataFile.LastWriteTimeUtc;

            if (!contextFile.Exists || !appDataFile.Exists) {
                Log.Warn("File not found. Context exist: " + contextFile.Exists + ", data exist: " + appDataFile.Exists);
                return null;
            }
            return new PatientFile() {
                ContextFile = contextFile,
                DataFile = appDataFile,
                DataLastUpdate = lastdate,
                Id = id
            };
        }

        public static List<PatientFile> GetPatientFiles() {
            var dataFolder = GetPatientDataFolder();
            if (dataFolder == null) {
                return new List<PatientFile>();
            }

            Log.Debug("Start load files from FileSystem. Path: " + dataFolder.FullName);

            // Each context file is paired with an AppData file in the same folder by replacing every
            // "Context" in its name. Contexts without an AppData file are skipped. Example:
            // "42.Patient.Context.xml" pairs with "42.Patient.AppData.xml" and gives Id "42".
            var files = dataFolder.EnumerateFiles("*.Patient.Context.xml");
            var dataFiles = files.Select(context => new
                                                         {
                                                             context,
                                                             dataFile =
                                                         new FileInfo(Path.Combine(context.DirectoryName, context.Name.Replace("Context", "AppData")))
                                                         })
                                .Where(arg => arg.dataFile.Exists)
                                .Select(arg => new PatientFile()
                                                   {
                                                       ContextFile = arg.context,
                                                       DataFile = arg.dataFile,
                                                       DataLastUpdate = arg.dataFile.LastWriteTimeUtc,
                                                       Id = arg.dataFile.Name.Split('.')[0]
                                                   }).ToList();
            // ToList runs the query here, so file existence and write times are read once, at this
            // call.
            return dataFiles;

        }

        /// <summary>
        /// Output is a zlib-wrapped deflate stream. A level of -1 asks Deflater for its default,
        /// and 0 to 9 trade speed for size. Null or empty input gives an empty array, not a
        /// compressed empty stream.
        /// </summary>
        public static byte[] CompressData(byte[] originalData, int compressionLevel = -1) {
            byte[] outputBytes;

            if (originalData == null || originalData.Length <= 0) {
                return new byte[0];
            }

            var deflater = new Deflater(compressionLevel);

            using (var outputStream = new System.IO.MemoryStream()) {
                using (var compressor = new DeflaterOutputStream(outputStream, deflater)) {
                    compressor.Write(originalData, 0, originalData.Length);
                    compressor.Flush();
                    // Close finishes the deflate stream, so its trailing bytes reach outputStream
                    // before ToArray. It also closes outputStream, but MemoryStream.ToArray still
                    // works after a close.
                    compressor.Close();

                    outputBytes = outputStream.ToArray();
                }
            }

            return outputBytes;
        }

        /// <summary>
        /// Packs each element's marshaled layout back to back, so the output is Marshal.SizeOf(T) *
        /// Length bytes. Example: three 8-byte structs give 24 bytes. Null input gives null. What an
        /// element allocated for its fields is freed before the next one and at the end.
        /// </summary>
        public static byte[] ConvertArrayToBytes<T>(T[] array) {
            byte[] outputBytes = null;
            if (array != null) {
                var outputPtr = IntPtr.Zero;
                // The size of T's unmanaged layout, which can differ from its managed size.
                int objSize = Marshal.SizeOf(typeof(T));

                try {
                    // Allocate a blob of hGlobal memory which corresponds to a pointer to a structure (ie: IntPtr)
                    outputPtr = Marshal.AllocHGlobal(objSize);



                    if (outputPtr != IntPtr.Zero) {
                        var outputOffset = 0;
                        outputBytes = new byte[objSize * array.Length];

                        for (int i = 0; i < array.Length; i++) {
                            // Copy each managed structure to the allocated pointer memory space
                            Marshal.StructureToPtr(array[i], outputPtr, i > 0);

                            // copy from the pointer into the byte array
                            Marshal.Copy(outputPtr, outputBytes, outputOffset, objSize);

                            outputOffset += objSize;
                        }
                        if (array.Length > 0) {
                            // Frees the last element's allocations. It is skipped for an empty
                            // array, where nothing was written.
                            Marshal.DestroyStructure(outputPtr, typeof(T));
                        }
                    }
                }
                finally {
                    // Insure that the hGlobaly memory block is freed.
                    if (outputPtr != IntPtr.Zero) {
                        Marshal.FreeHGlobal(outputPtr);
                    }
                }
            }
            return outputBytes;
        }

    }

}
