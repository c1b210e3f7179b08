// Stand-in for CommonLibrary.NET's ComLib.Extensions, which no package registry serves:
// only the member that MonitorCommon calls.
using System;

namespace ComLib.Extensions {
    public static class IntegerExtensions {
        /// <summary>
        /// Gives a time span of this many seconds.
        /// </summary>
        public static TimeSpan Seconds(this int count) {
            return TimeSpan.FromSeconds(count);
        }
    }
}
