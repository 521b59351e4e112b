/*
 * Shorthands over Acr.UserDialogs. One shows an alert whose button falls back to
 * StringResources.OkButtonText. The other shows a toast that joins title and description with ": "
 * and lasts 3000 ms by default.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace DalleVik.Portable.Extensions
{
    public static class UserDialogsExtensions
    {
        public static Task ShowAlertMessage(this IUserDialogs dialogs, string message, string title = null, string okText = null)
            => dialogs.AlertAsync(message, title, okText ?? StringResources.OkButtonText);

        public static IDisposable InfoToast(this IUserDialogs dialogs, string title, string description = null, int timeoutMillis = 3000)
            => dialogs.Toast(new ToastConfig(string.IsNullOrEmpty(description) ? title : title + ": " + description).SetDuration(timeoutMillis));
    }
}
