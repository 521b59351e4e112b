/*
 * The instance face of the static DiagnosticsLogger. Every service built on this class reads and
 * writes the same process-wide profiler state, so the user's on/off switch and the counters are
 * shared. Subclasses supply only IsOnMainThread. The thread checks use it to log a warning with
 * the current stack trace when code runs on the wrong thread, and only while profiling is enabled.
 */
using System;
using DalleVik.Portable.Extensions;
using Splat;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// The shared part of the platform diagnostics services: the profiler's records are kept by DiagnosticsLogger, and the
    /// platform says which thread is the main one.
    /// </summary>
    public abstract class DiagnosticServiceBase : IEnableLogger
    {
        protected DiagnosticServiceBase(IConcurrencyCollectionFactory factory, IThreadInvocationHelper threadHelper)
        {
        }

        public abstract bool IsOnMainThread { get; }

        public bool IsProfilingEnabled => DiagnosticsLogger.IsProfilingEnabled;

        /// <summary>
        /// Writes the static flag, so turning profiling on or off here affects every instance and
        /// every direct caller of the logger.
        /// </summary>
        public bool IsProfilingDisabledByUser { get => DiagnosticsLogger.IsProfilingDisabledByUser; set => DiagnosticsLogger.IsProfilingDisabledByUser = value; }

        public bool IsProfilingDisabledByConfig => DiagnosticsLogger.IsProfilingDisabledByConfig;

        /// <summary>
        /// Each read takes a new id, so a caller that needs one id for a request must read it once
        /// and keep it.
        /// </summary>
        public int NextNetworkCallId => DiagnosticsLogger.NextNetworkCallId;

        public void VerifyOnUiThread()
        {
            // When profiling is off, nothing is checked and nothing is logged, whatever thread
            // runs this.
            if (IsProfilingEnabled && !IsOnMainThread)
                this.Log().Warn("Expected the UI thread: " + Environment.StackTrace);
        }

        public void VerifyOnBackgroundThread()
        {
            if (IsProfilingEnabled && IsOnMainThread)
                this.Log().Warn("Expected a background thread: " + Environment.StackTrace);
        }

        public string GetMemoryData() => DiagnosticsLogger.GetMemoryData();

        /// <summary>
        /// Counts one more live object under the element's short type name; Finalize lowers the
        /// same count.
        /// </summary>
        public void Create(object element, string parentName = null) => DiagnosticsLogger.Create(element);

        public void Finalize(object element) => DiagnosticsLogger.Finalize(element);

        public void FinalizeDisposable(object element, int hash) => DiagnosticsLogger.Finalize(element);

        public void RecordMethodCall(DateTime methodStartUtc, string methodName) => DiagnosticsLogger.RecordMethodCall(methodStartUtc, methodName);

        public void RecordNetworkCall(int requestId, string requestType, DateTime methodStartUtc, string url, int requestSize, int responseSize, string errorMessage = null)
            => DiagnosticsLogger.RecordNetworkCall(requestId, requestType, methodStartUtc, url, requestSize, responseSize, errorMessage);

        public string GetMethodTraceStats() => DiagnosticsLogger.GetMethodTraceStats();

        public string GetNetworkTrafficStats() => DiagnosticsLogger.GetNetworkTrafficStats();

        /// <summary>
        /// Clears every record, but the network call id keeps counting from where it was.
        /// </summary>
        public void Clear() => DiagnosticsLogger.Clear();
    }
}
