/*
 * Process-wide singleton holding pending file events, with at most one Element per file name. Add
 * replaces by name, and Remove and GetElement look up by the element's File.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MonitorCommon.Dexcom;
using System.Collections;

namespace MonitorCommon.FileObserver {
    public class Queue {
        private static Queue _instance;

        private readonly Dictionary<string, Element> _queue = new Dictionary<string, Element>();

        public DateTime LastEvent = DateTime.Now;

        private Queue() {
           
        }

        public static Queue Instance {
            get {
                if (_instance == null) {
                    _instance = new Queue();
                }
                return _instance;
            }
        }

        public void Add(Element element) {
            // The indexer inserts or overwrites, so a duplicate name never throws.
            _queue[element.File] = element;
        }

        public void Remove(Element element) {
            _queue.Remove(element.File);
        }

        public Element GetElement(Element element) {
            // Throws KeyNotFoundException when no entry has that file name.
            return _queue[element.File];
        }

        public List<Element> GetAll() {
            // Returns a snapshot list, so later changes to the queue do not show in it.
            return _queue.Values.ToList();
        }

    }
}
