using System.Threading.Tasks;
using Acr.UserDialogs;

namespace DalleVik.Portable.Extensions
{
    public static class UserDialogsExtensions
    {
        public static Task ShowAlertMessage(this IUserDialogs dialogs, string message, string title = null, string okText = null)
            => dialogs.AlertAsync(message, title, okText ?? StringResources.OkButtonText);
    }
}
