/*
 * Holds a user's sign-in session: refresh and access tokens, guest flag, environment, install
 * token and profile. LogIn, LogOut and ContinueAsGuest change this same instance, while
 * CurrentState and GetAuthorizationHeaderValue read it back. A non-empty RefreshToken alone
 * decides whether the session counts as authenticated. Clone copies another instance's fields onto
 * this one.
 */
using Newtonsoft.Json;

namespace DalleVik.Portable.Models;

public class AuthState
{
    public const string AuthInstallTokenKey = "AuthInstallToken";
    public string RefreshToken { get; set; }
    public string AccessToken { get; set; }
    public bool PromptLoginAgain { get; set; }
    public bool InGuestMode { get; set; }
    public AppEnvironment AuthStateEnvironment { get; set; }
    public string AuthInstallToken { get; set; }
    public UserProfileDetail Profile { get; set; }

    public bool IsAuthenticated()
    {
        return !string.IsNullOrEmpty(RefreshToken);
    }

    public bool IsPreviewFeatureUser()
    {
        // A missing profile or role list gives false, as does any role string that does not parse
        // case-sensitively to ROLE_PreviewFeatureUser.
        if (Profile == null) {
            return false;
        }

        if (Profile.Roles == null) {
            return false;
        }

        foreach (var role in Profile.Roles) {
            if (System.Enum.TryParse(role, out UserRole previewFeatureUserRole) && previewFeatureUserRole == UserRole.ROLE_PreviewFeatureUser) {
                return true;
            }
        }

        return false;
    }

    public AuthenticationState CurrentState()
    {
        // This is checked first, so a session that has a refresh token reports Authenticated even
        // when InGuestMode is also true.
        if (IsAuthenticated())
        {
            return AuthenticationState.Authenticated;
        }

        if (InGuestMode)
        {
            return AuthenticationState.Anonymous;
        }

        return AuthenticationState.None;
    }

    public System.Net.Http.Headers.AuthenticationHeaderValue GetAuthorizationHeaderValue()
    {
        if (!IsAuthenticated())
        {
            return null;
        }
        return new System.Net.Http.Headers.AuthenticationHeaderValue("bearer", AccessToken);
    }

    public void Clone(AuthState from)
    {
        RefreshToken = from.RefreshToken;
        AccessToken = from.AccessToken;
        PromptLoginAgain = from.PromptLoginAgain;
        InGuestMode = from.InGuestMode;
        Profile = from.Profile;
        AuthStateEnvironment = from.AuthStateEnvironment;
        AuthInstallToken = from.AuthInstallToken;
    }

    public void ContinueAsGuest()
    {
        // LogOut resets InGuestMode to false, so the flag has to be set after that call.
        LogOut();
        InGuestMode = true;
    }

    public AuthState LogIn(string refreshToken, string accessToken, string authInstallToken)
    {
        // An empty string is rejected as well as null, because IsAuthenticated treats both as
        // signed out.
        if (string.IsNullOrEmpty(refreshToken)) {
            throw new System.ArgumentNullException("refreshToken");
        }

        RefreshToken = refreshToken;
        AccessToken = accessToken;
        InGuestMode = false;
        AuthStateEnvironment = AppConfig.Environment;
        AuthInstallToken = authInstallToken;

        return this;
    }

    public AuthState LogOut()
    {
        // Profile and PromptLoginAgain are left as they are.
        RefreshToken = string.Empty;
        AccessToken = string.Empty;
        InGuestMode = false;
        AuthStateEnvironment = AppEnvironment.Unspecified;
        AuthInstallToken = null;

        return this;
    }
}
