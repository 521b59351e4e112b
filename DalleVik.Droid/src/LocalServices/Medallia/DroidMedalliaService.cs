/*
 * Adapts the shared Medallia service interface to the Android MedalliaDigital SDK. When a form is
 * shown, the caller's .NET delegates are wrapped in an MDResultCallback, a Java object the SDK can
 * call back into. That callback turns the SDK's error into a portable MedalliaExternalError.
 * Custom parameter values are converted to Java objects by ToJavaValue before they are handed to
 * the SDK.
 */
using Android.Runtime;
using Com.Medallia.Digital.Mobilesdk;
using DalleVik.Portable.Models.Medallia;
using DalleVik.Portable.Services.Medallia;
using Splat;
using System;
using System.Collections.Generic;

using DTO = DalleVik.Portable.Models.Medallia;

namespace DalleVik.Droid.LocalServices.Medallia
{
    public class MDResultCallback : Java.Lang.Object, IMDResultCallback
    {
        private readonly Action onSuccess;
        private readonly Action<MedalliaExternalError> onError;

        public MDResultCallback(Action onSuccess = null, Action<MedalliaExternalError> onError = null)
        {
            // Missing delegates are replaced with no-op lambdas, so OnSuccess and OnError can
            // invoke them without null checks.
            if (onSuccess == null)
            {
                onSuccess = () => { };
            }
            if (onError == null)
            {
                onError = (err) => { };
            }

            this.onSuccess = onSuccess;
            this.onError = onError;
        }

        public void OnSuccess()
        {
            this.onSuccess();
        }
        public void OnError(MDExternalError p0)
        {
            // Only the error code and message are copied from the Java error into the portable
            // model.
            var error = new MedalliaExternalError() { ErrorCode = p0.ErrorCode, Message = p0.Message };
            this.onError(error);
        }
    }
    public class DroidMedalliaService : IMedalliaService, IEnableLogger
    {

        public void ShowForm(string formId, System.Action onSuccess, Action<MedalliaExternalError> onError)
        {
            MedalliaDigital.ShowForm(formId, new MDResultCallback(onSuccess, onError));
        }

        public void SetCustomParameter(string key, object obj)
        {
            // Strings, numbers and booleans are converted to Java values; other values are passed
            // in a Java wrapper object that holds the .NET value.
            MedalliaDigital.SetCustomParameter(key, ToJavaValue(obj));
        }

        public void SetCustomParameters(Dictionary<string, object> parameters)
        {
            var newDic = new Dictionary<string, Java.Lang.Object>();
            // A null dictionary throws here. Each value is converted the same way as in
            // SetCustomParameter.
            foreach (var item in parameters)
            {
                newDic.Add(item.Key, ToJavaValue(item.Value));
            }
            MedalliaDigital.SetCustomParameters(newDic);
        }

        public void EnableIntercept()
        {
            MedalliaDigital.EnableIntercept();
        }

        public void DisableIntercept()
        {
            MedalliaDigital.DisableIntercept();
        }

        /// <summary>
        /// The first matching case wins, and values that are already Java objects pass through
        /// unchanged. An int therefore becomes a Java Integer, not a Long. A null value matches
        /// none of the type patterns and falls to the default, which gives a wrapper whose Value is
        /// null.
        /// </summary>
        private static Java.Lang.Object ToJavaValue(object obj)
        {
            switch (obj)
            {
                case Java.Lang.Object j: return j;
                case string s: return new Java.Lang.String(s);
                case bool b: return new Java.Lang.Boolean(b);
                case int i: return new Java.Lang.Integer(i);
                case long l: return new Java.Lang.Long(l);
                case float f: return new Java.Lang.Float(f);
                case double d: return new Java.Lang.Double(d);
                default: return new JavaObject<object>(obj);
            }
        }

        /// <summary>
        /// Lets a value with no Java counterpart be passed where the SDK expects a Java object; the
        /// .NET value is kept in Value.
        /// </summary>
        class JavaObject<T> : Java.Lang.Object
        {
            public JavaObject(T obj)
            {
                Value = obj;
            }

            public T Value { get; private set; }
        }
    }
}
