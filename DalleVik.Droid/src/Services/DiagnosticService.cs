/*
 * Android side of the diagnostics service. It supplies the main-thread test and exposes
 * DiagnosticServiceBase members through explicit IDiagnosticService implementations. Each
 * interface member only forwards to the base class, so the profiling, tracing and statistics logic
 * lives there, and callers that hold IDiagnosticService reach it through these one-line bridges.
 */
using System;

using Android.OS;

using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;

namespace DalleVik.Droid.Services
{
    public class DiagnosticService : DiagnosticServiceBase, IDiagnosticService
    {
        /// <summary>
        /// Both dependencies are passed unchanged to the base constructor; nothing is stored here.
        /// </summary>
        public DiagnosticService(IConcurrencyCollectionFactory fact, IThreadInvocationHelper threadHelper)
            : base(fact, threadHelper)
        { }

        /// <summary>
        /// A thread counts as main only when its Looper is the application's main Looper. A thread
        /// with no Looper gets null here and reports false.
        /// </summary>
        public override bool IsOnMainThread => Looper.MyLooper() == Looper.MainLooper;

        bool IDiagnosticService.IsProfilingEnabled => base.IsProfilingEnabled;
        /// <summary>
        /// The setter writes straight through to the base property, so a user opt-out set through
        /// the interface is visible to the base class logic.
        /// </summary>
        bool IDiagnosticService.IsProfilingDisabledByUser { get => base.IsProfilingDisabledByUser; set => base.IsProfilingDisabledByUser = value; }
        bool IDiagnosticService.IsProfilingDisabledByConfig => base.IsProfilingDisabledByConfig;
        int IDiagnosticService.NextNetworkCallId => base.NextNetworkCallId;

        void IDiagnosticService.VerifyOnUiThread()
        {
            base.VerifyOnUiThread();
        }

        void IDiagnosticService.VerifyOnBackgroundThread()
        {
            base.VerifyOnBackgroundThread();
        }

        string IDiagnosticService.GetMemoryData()
        {
            return base.GetMemoryData();
        }

        void IDiagnosticService.Create(object element, string parentName)
        {
            base.Create(element, parentName);
        }

	    void IDiagnosticService.Finalize(object element)
        {
            base.Finalize(element);
        }

        void IDiagnosticService.FinalizeDisposable(object element, int hash)
        {
            base.FinalizeDisposable(element, hash);
        }

        void IDiagnosticService.RecordMethodCall(DateTime methodStartUtc, string methodName)
        {
            base.RecordMethodCall(methodStartUtc, methodName);
        }

        void IDiagnosticService.RecordNetworkCall(int requestId, string requestType, DateTime methodStartUtc, string url, int requestSize, int responseSize, string errorMessage)
        {
            base.RecordNetworkCall(requestId, requestType, methodStartUtc, url, requestSize, responseSize, errorMessage);
        }

        string IDiagnosticService.GetMethodTraceStats()
        {
            return base.GetMethodTraceStats();
        }

        string IDiagnosticService.GetNetworkTrafficStats()
        {
            return base.GetNetworkTrafficStats();
        }

        void IDiagnosticService.Clear()
        {
            base.Clear();
        }
    }
}
