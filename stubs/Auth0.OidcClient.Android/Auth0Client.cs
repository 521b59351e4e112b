// Stands in for Auth0's OIDC client for Android: no browser sign-in can run, so it asks the tenant at Domain (the sign-in stand-in) for the tokens of the user given as login_hint, else of the user given to the host in ANDROIDHOST_USER (password grant).
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IdentityModel.OidcClient.Results;

namespace Auth0.OidcClient
{
    public class Auth0ClientOptions
    {
        public string Domain { get; set; }
        public string ClientId { get; set; }
        public string Scope { get; set; } = "openid";
        public IBrowser Browser { get; set; }
        public HttpMessageHandler RefreshTokenMessageHandler { get; set; }
        public HttpMessageHandler BackchannelHandler { get; set; }
    }

    public class ActivityMediator
    {
        public static ActivityMediator Instance { get; } = new ActivityMediator();
        public event Action<string> ActivityMessageReceived;
        public void Send(string response) => ActivityMessageReceived?.Invoke(response);
    }

    public class Auth0Client
    {
        readonly Auth0ClientOptions options;

        public Auth0Client(Auth0ClientOptions options) { this.options = options; }

        public async Task<LoginResult> LoginAsync(object extraParameters = null, CancellationToken cancellationToken = default)
        {
            // Options.Browser is never used and the grant sends no password, whereas Auth0's
            // client signs the user in through that browser with the authorization-code flow.
            var user = LoginHint(extraParameters) ?? Environment.GetEnvironmentVariable("ANDROIDHOST_USER");
            if (string.IsNullOrEmpty(user))
                return new LoginResult("login_required", "No user was given to sign in (login_hint or ANDROIDHOST_USER)");
            var token = await Backchannel(options.BackchannelHandler).RequestPasswordTokenAsync(new PasswordTokenRequest
                { Address = TokenEndpoint, ClientId = options.ClientId, UserName = user, Scope = options.Scope }, cancellationToken);
            if (token.IsError)
                return new LoginResult(token.Error, token.ErrorDescription);
            var claims = new JwtSecurityTokenHandler().ReadJwtToken(token.IdentityToken).Claims;
            return With(new LoginResult(), ("User", new ClaimsPrincipal(new ClaimsIdentity(claims, "auth0"))), ("IdentityToken", token.IdentityToken),
                ("AccessToken", token.AccessToken), ("RefreshToken", token.RefreshToken), ("AccessTokenExpiration", DateTimeOffset.UtcNow.AddSeconds(token.ExpiresIn)),
                ("AuthenticationTime", DateTimeOffset.UtcNow));
        }

        public async Task<RefreshTokenResult> RefreshTokenAsync(string refreshToken, object extraParameters = null, CancellationToken cancellationToken = default)
        {
            var token = await Backchannel(options.RefreshTokenMessageHandler).RequestRefreshTokenAsync(new RefreshTokenRequest
                { Address = TokenEndpoint, ClientId = options.ClientId, RefreshToken = refreshToken }, cancellationToken);
            if (token.IsError)
                return With(new RefreshTokenResult(), ("Error", token.Error));
            return With(new RefreshTokenResult(), ("AccessToken", token.AccessToken), ("IdentityToken", token.IdentityToken), ("RefreshToken", token.RefreshToken),
                ("ExpiresIn", token.ExpiresIn), ("AccessTokenExpiration", DateTimeOffset.UtcNow.AddSeconds(token.ExpiresIn)));
        }

        /// <summary>The tenant's token endpoint; the sign-in stand-in there is plain http.</summary>
        string TokenEndpoint => (options.Domain.Contains("://") ? "" : "http://") + options.Domain.TrimEnd('/') + "/oauth/token";

        static HttpClient Backchannel(HttpMessageHandler handler) => handler == null ? new HttpClient() : new HttpClient(handler, false);

        /// <summary>The OIDC result types only have internal setters.</summary>
        static T With<T>(T result, params (string Name, object Value)[] values)
        {
            foreach (var (name, value) in values)
                typeof(T).GetProperty(name).SetValue(result, value);
            return result;
        }

        /// <summary>
        /// ExtraParameters serve here only to find login_hint, either as their own property or as a
        /// property of their Data, whereas Auth0's client adds them to the authorize request
        /// instead.
        /// </summary>
        static string LoginHint(object parameters)
        {
            if (parameters == null) return null;
            var type = parameters.GetType();
            if (type.GetProperty("login_hint")?.GetValue(parameters) is string hint) return hint;
            var data = type.GetProperty("Data")?.GetValue(parameters);
            return data?.GetType().GetProperty("login_hint")?.GetValue(data) as string;
        }
    }
}
