// Stands in for the Medallia Digital mobile SDK: no feedback service here, so showing a form reports an error and parameters are only kept.
using System.Collections.Generic;
using Android.Runtime;

namespace Com.Medallia.Digital.Mobilesdk
{
    public interface IMDResultCallback : IJavaObject, Java.Interop.IJavaPeerable
    {
        void OnSuccess();
        void OnError(MDExternalError error);
    }

    public class MDExternalError : Java.Lang.Object
    {
        public MDExternalError(int errorCode, string message) { ErrorCode = errorCode; Message = message; }
        public int ErrorCode { get; }
        public string Message { get; }
    }

    public static class MedalliaDigital
    {
        static readonly Dictionary<string, Java.Lang.Object> parameters = new Dictionary<string, Java.Lang.Object>();
        public static bool InterceptEnabled { get; private set; }
        public static void ShowForm(string formId, IMDResultCallback callback) => callback?.OnError(new MDExternalError(-1, "Medallia is not available: form " + formId + " not shown"));
        public static void SetCustomParameter(string key, Java.Lang.Object value) => parameters[key] = value;
        public static void SetCustomParameters(IDictionary<string, Java.Lang.Object> values) { foreach (var kv in values) parameters[kv.Key] = kv.Value; }
        /// <summary>
        /// Only flips InterceptEnabled here, while the real SDK's intercept switch turns its own
        /// form prompting on or off.
        /// </summary>
        public static void EnableIntercept() => InterceptEnabled = true;
        public static void DisableIntercept() => InterceptEnabled = false;
    }
}
