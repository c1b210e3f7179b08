// Stand-in for CommonLibrary.NET's ComLib.Scheduling, which no package registry serves:
// only the members that MonitorCommon calls.
using System;
using System.Collections.Generic;
using System.Threading;

namespace ComLib.Scheduling {
    /// <summary>
    /// When a scheduled task runs: every Interval, the first run one Interval after scheduling.
    /// </summary>
    public class Trigger {
        public TimeSpan Interval { get; private set; }

        public Trigger Every(TimeSpan interval) {
            Interval = interval;
            return this;
        }
    }

    /// <summary>
    /// Runs named actions on thread-pool timers, which live on after the scheduling thread ends.
    /// </summary>
    public static class Scheduler {
        /// <summary>
        /// Holds every timer, so none is collected while its task is scheduled.
        /// </summary>
        private static readonly List<Timer> Tasks = new List<Timer>();

        /// <summary>
        /// Runs the action every trigger interval. The name only labels the task.
        /// </summary>
        public static void Schedule(string name, Trigger trigger, Action action) {
            lock (Tasks) {
                Tasks.Add(new Timer(state => action(), null, trigger.Interval, trigger.Interval));
            }
        }
    }
}
