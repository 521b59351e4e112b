/*
 * A process-wide profiler kept in static collections behind one lock, which makes recording and
 * reporting safe from any thread. Recording does nothing while profiling is disabled: always in
 * the Prod environment, and otherwise until the user turns it on. Each report method reads its
 * collection under the lock and returns plain text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using DalleVik.RemoteOperations;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// The in-app profiler: while profiling is on it counts method timings, network calls and live pages,
    /// and gives them back as text for the profiler page.
    /// </summary>
    public static class DiagnosticsLogger
    {
        private static readonly object sync = new object();
        private static readonly List<string> networkCalls = new List<string>();
        private static readonly Dictionary<string, (int Count, double TotalMs, double MaxMs)> methodCalls = new Dictionary<string, (int, double, double)>();
        private static readonly Dictionary<string, int> liveObjects = new Dictionary<string, int>();
        private static long networkBytes;
        private static int networkCallId;

        /// <summary>
        /// Profiling can never be turned on in a Prod build, whatever the user flag says.
        /// </summary>
        public static bool IsProfilingDisabledByConfig => AppConfigBuildParams.Environment == AppEnvironment.Prod;

        /// <summary>
        /// Starts as true, so profiling stays off until the user turns it on.
        /// </summary>
        public static bool IsProfilingDisabledByUser { get; set; } = true;

        public static bool IsProfilingEnabled => !IsProfilingDisabledByConfig && !IsProfilingDisabledByUser;

        /// <summary>
        /// Interlocked makes the ids unique across threads; the first id is 1, and Clear does not
        /// reset the counter.
        /// </summary>
        public static int NextNetworkCallId => Interlocked.Increment(ref networkCallId);

        public static void RecordNetworkCall(int id, string method, DateTime start, string url, int requestSize, int responseSize, string error = null)
        {
            if (!IsProfilingEnabled)
                return;
            // The elapsed time is measured before taking the lock, so time spent waiting for the
            // lock is not counted in the call's duration.
            var ms = (DateTime.UtcNow - start).TotalMilliseconds;
            lock (sync)
            {
                // The network total adds up the request and response sizes of every call recorded
                // since the last Clear.
                networkBytes += requestSize + responseSize;
                networkCalls.Add($"#{id} {method} {url} {ms:0} ms, sent {requestSize} B, received {responseSize} B{(error == null ? "" : " - " + error)}");
            }
        }

        public static void RecordMethodCall(DateTime start, string name)
        {
            if (!IsProfilingEnabled)
                return;
            var ms = (DateTime.UtcNow - start).TotalMilliseconds;
            lock (sync)
            {
                // A missing name leaves s as the all-default tuple, so the first call stores a
                // count of 1 and its own time as both the total and the maximum.
                methodCalls.TryGetValue(name, out var s);
                // For example, calls of 10 ms and 30 ms give (2, 40, 30), which is reported as
                // 20.0 ms average and 30.0 ms maximum.
                methodCalls[name] = (s.Count + 1, s.TotalMs + ms, Math.Max(s.MaxMs, ms));
            }
        }

        public static void Create(object instance) => CountObject(instance, 1);

        public static void Finalize(object instance) => CountObject(instance, -1);

        public static string GetMemoryData()
        {
            // GetTotalMemory(false) does not force a collection first. The byte count is divided
            // by 1024 with integer division.
            var text = new StringBuilder($"Managed memory: {GC.GetTotalMemory(false) / 1024} KB\n");
            lock (sync)
                foreach (var o in liveObjects.Where(o => o.Value != 0).OrderByDescending(o => o.Value))
                    text.AppendLine($"{o.Key}: {o.Value}");
            return text.ToString();
        }

        public static string GetMethodTraceStats()
        {
            var text = new StringBuilder();
            lock (sync)
                foreach (var m in methodCalls.OrderByDescending(m => m.Value.TotalMs))
                    text.AppendLine($"{m.Key}: {m.Value.Count} calls, {m.Value.TotalMs / m.Value.Count:0.0} ms avg, {m.Value.MaxMs:0.0} ms max");
            return text.ToString();
        }

        public static string GetNetworkTrafficStats()
        {
            lock (sync)
                return $"{networkCalls.Count} calls, {networkBytes} B\n" + string.Join("\n", networkCalls);
        }

        public static void Clear()
        {
            lock (sync)
            {
                networkCalls.Clear();
                methodCalls.Clear();
                liveObjects.Clear();
                networkBytes = 0;
            }
        }

        private static void CountObject(object instance, int change)
        {
            if (!IsProfilingEnabled || instance == null)
                return;
            // The key is the short type name without its namespace, so two types with the same
            // name in different namespaces share one count.
            var name = instance.GetType().Name;
            lock (sync)
            {
                liveObjects.TryGetValue(name, out var count);
                liveObjects[name] = count + change;
            }
        }
    }
}
