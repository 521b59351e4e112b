/*
 * Drives sign-in. It reports whether it is initialized and whether a user is authenticated,
 * exposes the signed-in state and a profile that may be null, and offers login, signup, guest
 * access, logout, reauthentication and biometric prompts. Property changes are raised through
 * PropertyChanged.
 */
#nullable enable

using DalleVik.Portable.Models;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IAuthenticationService
    {
        bool IsInitialized { get; }
        bool IsUserAuthenticated { get; }
        AuthState CurrentAuthenticatedUser { get; }
        UserProfileDetail? CurrentAuthenticatedUserProfile { get; }
        bool UserHasTappedLogoutButton { get; set; }
        bool UserHasTappedLoginButton { get; set; }

        Task<bool> EnsureLoggedIn(string message);

        Task Login();
        /// <summary>
        /// By default logout navigates to the login screen, syncs, and does not bypass
        /// confirmation; callers pass false or true to change each.
        /// </summary>
        Task<bool> Logout(bool navigateToLoginScreen = true, bool sync = true, bool bypassConfirmation = false);
        Task Signup();
        Task ContinueAsGuest();
        Task UpdateCheckinContacts(User user);

        /// <summary>
        /// Display the reauth ui, and throws exceptions if unable to done.
        /// </summary>
        /// <returns></returns>
        Task<bool> DisplayReauthUi();

        /// <summary>
        /// Display the biometric ui.
        /// </summary>
        /// <returns></returns>
        Task<bool> DisplayBiometricUi();

        event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
