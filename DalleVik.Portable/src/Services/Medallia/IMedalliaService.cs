using System;
using System.Collections.Generic;
using DalleVik.Portable.Models.Medallia;

namespace DalleVik.Portable.Services.Medallia
{
    /// <summary>
    /// Shows a form by id with optional success and error callbacks, which default to null. It also
    /// sets custom parameters one at a time or from a dictionary, and turns intercept on or off.
    /// </summary>
    public interface IMedalliaService
    {
        void ShowForm(string formId, Action onSuccess = null, Action<MedalliaExternalError> onError = null);
        void SetCustomParameter(string key, object obj);
        void SetCustomParameters(Dictionary<string, object> parameters);
        void EnableIntercept();
        void DisableIntercept();
    }
}
