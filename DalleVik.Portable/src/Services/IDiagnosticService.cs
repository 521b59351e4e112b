using System;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Profiling switches, thread checks and recording of method and network timings; methods are
    /// expected to return immediately when profiling is disabled by configuration.
    /// </summary>
    public interface IDiagnosticService
    {
        /// <summary>
        /// Determines if AlbeTia will report to "managed services" most common AlbeTia diagnostics.  IsProfilingDisabledByUser takes priority if both this and IsProfilingDisabledByUser is false
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is profiling on; otherwise, <c>false</c>.
        /// </value>
        bool IsProfilingEnabled { get; }

        /// <summary>
        /// Will be overriden by IsProfilingEnabled.  Controlled through a user setting that if set to true, will disable all AlbeTia app-specific diagnostic services
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is profiling disabled by user; otherwise, <c>false</c>.
        /// </value>
        bool IsProfilingDisabledByUser { get; set; }

        /// <summary>
        /// Controlled through a static setting.  Will force every AlbeTia AlbeTia diagnostic method to return immediately
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is profiling disabled by configuration; otherwise, <c>false</c>.
        /// </value>
        bool IsProfilingDisabledByConfig { get; }

        /// <summary>
        /// Determines if the current thread is the UI thread.
        /// </summary>
        bool IsOnMainThread { get; }

        /// <summary>
        /// Used as a "counter" to identify each new network request
        /// </summary>
        int NextNetworkCallId { get; }

        /// <summary>
        /// Cause a debug assert error when the current thread is not the UI thread
        /// </summary>
        void VerifyOnUiThread();

        /// <summary>
        /// Cause a debug assert error when the current thread is the UI thread
        /// </summary>
        void VerifyOnBackgroundThread();

        /// <summary>
        /// Gets the memory data of device being used.
        /// </summary>
        /// <returns>The memory data.</returns>
        string GetMemoryData();

        /// <summary>
        /// Records the creation of an element.  Used to track the creation of views, pages, and view models to determine
        /// memory and performance problems due to excessive or long lasting objects
        /// </summary>
        /// <param name="element">Element being created</param>
        /// <param name="parentName">If <c>null</c> this instance's name is automatically used</param>
        void Create(object element, string parentName = null);

        /// <summary>
        /// Records the removal of an element.  Used to track the creation of views, pages, and view models to determine
        /// memory issues
        /// </summary>
        /// <param name="element">Element.</param>
        void Finalize(object element);

        /// <summary>
        /// Used by IDisposable when finalize is called, and the objects were registered with Create for this support
        /// </summary>
        /// <param name="element">Element.</param>
        /// <param name="hash">Hash.</param>
        void FinalizeDisposable(object element, int hash);

        /// <summary>
        /// Records when a method is called, and how long it took from methodStartUtc to when RecordMethodCall is invoked
        /// </summary>
        /// <param name="methodStartUtc">Method start.</param>
        /// <param name="methodName">Method name.</param>
        void RecordMethodCall(DateTime methodStartUtc, string methodName);

        /// <summary>
        /// Records network request (Both start and finish are recorded with this method) called, how long it took from during the request
        /// </summary>
        /// <param name="requestId">A unique numeric value to give to a request.  Created via RecordMethodCall</param>
        /// <param name="requestType">e.g. GET or POST</param>
        /// <param name="methodStartUtc">Method start.</param>
        /// <param name="url">URL.</param>
        /// <param name="requestSize">Request size.</param>
        /// <param name="responseSize">Response size.</param>
        /// <param name="errorMessage">Error message.</param>
        void RecordNetworkCall(int requestId, string requestType, DateTime methodStartUtc, string url, int requestSize, int responseSize, string errorMessage = null);
        /// <summary>
        /// Returns recorded method timings as text; the data stays until Clear is called.
        /// </summary>
        string GetMethodTraceStats();
        /// <summary>
        /// Returns recorded network requests as text; the data stays until Clear is called.
        /// </summary>
        string GetNetworkTrafficStats();

        /// <summary>
        /// Clears the method/network call data.
        /// </summary>
        void Clear();
    }
}
