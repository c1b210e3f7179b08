/*
 * Immutable record of one watched file event: the file name as the watcher reported it and the
 * kind of change.
 */
using System.IO;

namespace MonitorCommon.FileObserver {
    public class Element{
        private readonly string _file;
        private readonly WatcherChangeTypes _type;

        public Element(string file, WatcherChangeTypes type) {
            _file = file;
            _type = type;
        }

        public string File {
            get {
                return _file;
            }
        }

        public WatcherChangeTypes Type {
            get {
                return _type;
            }
        }
    }
}
