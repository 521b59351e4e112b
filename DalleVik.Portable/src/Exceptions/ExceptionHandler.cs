using System;

namespace DalleVik.Portable.Exceptions
{
    /// <summary>
    /// Runs a call and hands its result or its exception to the callbacks; a failed call yields the fallback value.
    /// </summary>
    public static class ExceptionHandler
    {
        public static TResult RunWithCallback<TResult>(Func<TResult> func, TResult fallback, Action<TResult> onSuccess = null, Action<Exception> onFailure = null)
        {
            TResult result;
            try
            {
                result = func();
            }
            catch (Exception e)
            {
                onFailure?.Invoke(e);
                return fallback;
            }

            onSuccess?.Invoke(result);
            return result;
        }

        public static void RunWithCallback(Action action, Action onSuccess = null, Action<Exception> onFailure = null)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                onFailure?.Invoke(e);
                return;
            }

            onSuccess?.Invoke();
        }
    }
}
