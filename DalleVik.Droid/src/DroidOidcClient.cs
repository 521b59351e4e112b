/*
 * Implements the app's OIDC client on Android by wrapping an Auth0 client that signs in through
 * the Custom Tabs browser. LoginAsync builds extra authorize parameters from the seed email and
 * the force flag. It then maps the Auth0 login result and its claims into the app's own login
 * result and user profile types. HasTokenExpired and RefreshAccessToken let callers decide when to
 * renew an access token and then renew it.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Auth0.OidcClient;
using Splat;
using IdentityModel.Client;
using Xamarin.Forms.Internals;
using IdentityModel.OidcClient;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using DalleVik.Portable.I18n;
using DalleVik.Portable.Services;
using System.Net.Http;
using System.IdentityModel.Tokens.Jwt;
using Xamarin.Android.Net;

namespace DalleVik.Droid
{
    public class DroidOidcClient : IOidcClient, Splat.IEnableLogger
    {
        private readonly Auth0Client auth0Client;
        private readonly ILocalizationService localizationService;
        private readonly ChromeCustomTabsWebView browser;

        /// <summary>
        /// Tokens count as expired this many minutes before their real expiry, so refreshes happen
        /// early.
        /// </summary>
        private const int TokenForcedRefreshThresholdMinutes = 180;

        public DroidOidcClient(ILocalizationService localizationService)
        {
            // Reads MainActivity.Activity at construction, so that activity must already be set
            // when this client is created.
            browser = new ChromeCustomTabsWebView(MainActivity.Activity);

            var options = new Auth0ClientOptions
            {
                Domain = AppConfig.Auth0DomainName,
                ClientId = AppConfig.Auth0ClientId,
                Scope = "openid offline_access email profile",
            Browser = browser,
            RefreshTokenMessageHandler = new AndroidMessageHandler(),
            BackchannelHandler = new AndroidMessageHandler()
        };


            auth0Client = new Auth0Client(options);
            this.localizationService = localizationService;
        }

        /// <summary>
        /// Null or empty counts as expired. Otherwise the JWT's expiry is shifted back by the
        /// threshold: a token valid until 14:00 UTC reports expired from 11:00 UTC onward.
        /// </summary>
        public bool HasTokenExpired(string token)
        {
            if (string.IsNullOrEmpty(token)) return true;
            var jwt = new JwtSecurityTokenHandler().ReadJwtToken(token);
            if (jwt.ValidTo.AddMinutes(-TokenForcedRefreshThresholdMinutes) < DateTime.UtcNow)
            {
                this.Log().Debug($"Token expired");
                return true;
            }
            return false;
        }

        public async Task<AuthLoginResult> LoginAsync(string seedEmailAddress, bool forceLogin = false, CancellationToken cancellationToken = default)
        {

            string apiUrlBase = new Uri(AppConfig.TrailApiBaseUrl).GetComponents(UriComponents.SchemeAndServer, UriFormat.UriEscaped) + "/";

            object loginParameters;

            if (string.IsNullOrEmpty(seedEmailAddress))
            {
                // With no seed email, the only difference between the two branches is whether
                // prompt=login forces the login screen.
                if (forceLogin)
                {
                    loginParameters = new
                    {
                        prompt = "login", 
                        ApiUrlBase = apiUrlBase,
                        CultureCode = localizationService.SupportedFormatCultureCode,
                    };
                }
                else
                {
                    loginParameters = new
                    {
                        ApiUrlBase = apiUrlBase,
                        CultureCode = localizationService.SupportedFormatCultureCode
                    };
                }
            }
            else
            {
                // User has provided the Email. If they start new, we want to pass the seed email to the V2 Login page via the login_hint param
                if (forceLogin)
                {
                    // With a seed email, the hint is sent nested under Data in both branches, and
                    // as a top-level login_hint only when login is forced.
                    loginParameters = new
                    {
                        prompt = "login", // Force auth0 to load the universal login view every time
                        login_hint = seedEmailAddress,
                        ApiUrlBase = apiUrlBase,
                        Data = new { login_hint = seedEmailAddress },
                        CultureCode = localizationService.SupportedFormatCultureCode
                    };
                }
                else
                {

                    loginParameters = new
                    {
                        ApiUrlBase = apiUrlBase,
                        Data = new { login_hint = seedEmailAddress },
                        CultureCode = localizationService.SupportedFormatCultureCode

                    };
                }
            }

            // The anonymous object is passed as extra authorize parameters, so its property names
            // become the request parameter names.
            var result = await auth0Client.LoginAsync(loginParameters, cancellationToken: cancellationToken);

            return new AuthLoginResult
            {
                IsError = result.IsError,
                Error = result.Error,
                RefreshToken = result.RefreshToken,
                AccessToken = result.AccessToken,
                IdentityToken = result.IdentityToken,
                Profile = result.IsError ? null : CreateUserProfile(result),
            };
        }

        /// <summary>
        /// Only the new access token is returned; any refresh token in the response is not passed
        /// back to the caller.
        /// </summary>
        public async Task<string> RefreshAccessToken(string refreshToken, System.Threading.CancellationToken cancellationToken = default)
        {
            var result = await auth0Client.RefreshTokenAsync(refreshToken, cancellationToken: cancellationToken);
            return result.AccessToken;
        }

        /// <summary>
        /// Profile fields with no matching claim are left null, except ClientID, which comes from
        /// configuration. The rider ID and roles are read from namespaced custom claims.
        /// </summary>
        private UserProfileDetail CreateUserProfile(LoginResult loginResult)
        {

            ClaimsPrincipal claimsPrincipal = loginResult.User;
            return new UserProfileDetail
            {
                Email = FindClaimStringOrDefault(claimsPrincipal, "email"),
                Connection = null,
                EmailVerified = FindClaimBoolOrDefault(claimsPrincipal, "email_verified"),
                ClientID = AppConfig.Auth0ClientId,
                UserId = FindClaimStringOrDefault(claimsPrincipal, "sub"),
                RiderId = FindClaimStringOrDefault(claimsPrincipal, "https://api.lantedor.com/riderId"),
                Provider = null,
                Picture = FindClaimStringOrDefault(claimsPrincipal, "picture"),
                Name = FindClaimStringOrDefault(claimsPrincipal, "name"),
                Nickname = FindClaimStringOrDefault(claimsPrincipal, "nickname"),
                IdentityTypes = null,
                CreatedAt = null,
                PortalApiCookies = null,
                Roles = FindAllClaimStrings(claimsPrincipal, "https://api.lantedor.com/roles"),
                Referrer = null,
            };

        }

        /// <summary>
        /// A null key returns the default without touching the principal. When several claims share
        /// the key, the first one wins.
        /// </summary>
        private string FindClaimStringOrDefault(ClaimsPrincipal claimsPrincipal, string key, string defaultValue = null)
        {
            var val = defaultValue;

            if (key == null)
            {
                return val;
            }

            var claim = claimsPrincipal.FindFirst(key);
            if (claim != null)
            {
                val = claim.Value;
            }
            return val;
        }

        /// <summary>
        /// When the claim exists but does not parse, TryParse sets the value to false, so the
        /// default is overridden in that case.
        /// </summary>
        private bool FindClaimBoolOrDefault(ClaimsPrincipal claimsPrincipal, string key, bool defaultValue = false)
        {
            var claim = claimsPrincipal.FindFirst(key);
            var val = defaultValue;
            if (claim != null)
            {
                bool.TryParse(claim.Value, out val);
            }
            return val;
        }

        /// <summary>
        /// The parse uses the current culture's date rules; a missing or unparseable claim yields
        /// the default.
        /// </summary>
        private DateTime? FindClaimDateTimeOrDefault(ClaimsPrincipal claimsPrincipal, string key, DateTime? defaultValue = null)
        {
            var claim = claimsPrincipal.FindFirst(key);
            DateTime? val = defaultValue;
            DateTime dt;
            if (claim != null && DateTime.TryParse(claim.Value, out dt))
            {
                val = dt;
            }
            return val;
        }

        /// <summary>
        /// Always returns a list: empty when no claim has the key, otherwise one entry per matching
        /// claim in the order the principal yields them.
        /// </summary>
        private List<string> FindAllClaimStrings(ClaimsPrincipal claimsPrincipal, string key)
        {
            var claims = claimsPrincipal.FindAll(key);
            var list = new List<string>();
            if (claims != null)
            {
                foreach (var claim in claims)
                {
                    list.Add(claim.Value);
                }
            }

            return list;

        }
    }
}
