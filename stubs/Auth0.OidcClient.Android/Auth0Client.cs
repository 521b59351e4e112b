// Stands in for Auth0's OIDC client for Android: no Auth0 tenant is reachable, so it signs in the user given as login_hint and issues unsigned tokens for that user.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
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
        static readonly ConcurrentDictionary<string, string> refreshTokens = new ConcurrentDictionary<string, string>();
        readonly Auth0ClientOptions options;

        public Auth0Client(Auth0ClientOptions options) { this.options = options; }

        public Task<LoginResult> LoginAsync(object extraParameters = null, CancellationToken cancellationToken = default)
        {
            var email = LoginHint(extraParameters);
            if (string.IsNullOrEmpty(email))
                return Task.FromResult(new LoginResult("login_required", "No user was given to sign in (login_hint)"));
            var refreshToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            refreshTokens[refreshToken] = email;
            var claims = Claims(email);
            return Task.FromResult(With(new LoginResult(), ("User", new ClaimsPrincipal(new ClaimsIdentity(claims, "auth0"))), ("IdentityToken", Token(claims)),
                ("AccessToken", Token(claims)), ("RefreshToken", refreshToken), ("AccessTokenExpiration", DateTimeOffset.UtcNow.AddHours(1)), ("AuthenticationTime", DateTimeOffset.UtcNow)));
        }

        public Task<RefreshTokenResult> RefreshTokenAsync(string refreshToken, object extraParameters = null, CancellationToken cancellationToken = default)
        {
            if (refreshToken == null || !refreshTokens.TryGetValue(refreshToken, out var email))
                return Task.FromResult(With(new RefreshTokenResult(), ("Error", "invalid_grant")));
            var claims = Claims(email);
            return Task.FromResult(With(new RefreshTokenResult(), ("AccessToken", Token(claims)), ("IdentityToken", Token(claims)), ("RefreshToken", refreshToken),
                ("ExpiresIn", 3600), ("AccessTokenExpiration", DateTimeOffset.UtcNow.AddHours(1))));
        }

        /// <summary>The OIDC result types only have internal setters.</summary>
        static T With<T>(T result, params (string Name, object Value)[] values)
        {
            foreach (var (name, value) in values)
                typeof(T).GetProperty(name).SetValue(result, value);
            return result;
        }

        static string LoginHint(object parameters)
        {
            if (parameters == null) return null;
            var type = parameters.GetType();
            if (type.GetProperty("login_hint")?.GetValue(parameters) is string hint) return hint;
            var data = type.GetProperty("Data")?.GetValue(parameters);
            return data?.GetType().GetProperty("login_hint")?.GetValue(data) as string;
        }

        static List<Claim> Claims(string email) => new List<Claim>
        {
            new Claim("sub", "auth0|" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant())))[..24].ToLowerInvariant()),
            new Claim("email", email),
            new Claim("email_verified", "true"),
            new Claim("name", email),
            new Claim("nickname", email.Split('@')[0]),
        };

        string Token(IEnumerable<Claim> claims) =>
            new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken("https://" + options.Domain + "/", options.ClientId, claims, DateTime.UtcNow, DateTime.UtcNow.AddHours(1)));
    }
}
