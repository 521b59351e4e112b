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
    /// <summary>
    /// Adapts the Medallia Java callback to .NET delegates. Null delegates become no-ops, so either
    /// callback can always be invoked.
    /// </summary>
    public class MDResultCallback : Java.Lang.Object, IMDResultCallback
    {
        private readonly Action onSuccess;
        private readonly Action<MedalliaExternalError> onError;

        public MDResultCallback(Action onSuccess = null, Action<MedalliaExternalError> onError = null)
        {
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
            // Copies the SDK error into the portable model before handing it on.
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
            // The SDK receives a Java wrapper object that holds the .NET value, not a converted
            // Java value.
            MedalliaDigital.SetCustomParameter(key, new JavaObject<object>(obj));
        }

        public void SetCustomParameters(Dictionary<string, object> parameters)
        {
            var newDic = new Dictionary<string, Java.Lang.Object>();
            // A null dictionary throws here. Each value is wrapped the same way as in
            // SetCustomParameter.
            foreach (var item in parameters)
            {
                newDic.Add(item.Key, new JavaObject<object>(item.Value));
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
        /// Java peer that only carries a managed reference, so any .NET value can be passed where a
        /// Java.Lang.Object is required.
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
