/*
 * Lets callers check user authentication, fetch the token and observe property changes.
 */
using System.ComponentModel;

namespace DalleVik.RemoteOperations.Models
{
    public interface ISupportAuthToken
    {
        event PropertyChangedEventHandler PropertyChanged;

        bool IsUserAuthenticated { get; }

        string GetAuthenticationToken();
    }
}
