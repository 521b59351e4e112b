// Stand-in for AsyncOAuth (a source-only OAuth 1.0a library): two-legged HMAC-SHA1 request signing, URL encoding and argument checks.
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AsyncOAuth
{
    /// <summary>
    /// Token has no members in this stub, unlike AsyncOAuth, whose tokens carry a key and a secret.
    /// </summary>
    public abstract class Token
    {
    }

    public static class Precondition
    {
        public static void NotNull<T>(T target, string parameterName, string message = "")
        {
            if (target == null)
            {
                throw new ArgumentNullException(parameterName, message);
            }
        }
    }

    public static class Utility
    {
        // RFC 3986 percent-encoding, as OAuth 1.0a requires.
        public static string UrlEncode(string value) => Uri.EscapeDataString(value ?? string.Empty);
    }

    public class OAuthMessageHandler : DelegatingHandler
    {
        private readonly string consumerKey;
        private readonly string consumerSecret;

        public OAuthMessageHandler(string consumerKey, string consumerSecret) : base(new HttpClientHandler())
        {
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var oauth = new[]
            {
                ("oauth_consumer_key", consumerKey),
                ("oauth_nonce", Guid.NewGuid().ToString("N")),
                ("oauth_signature_method", "HMAC-SHA1"),
                ("oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()),
                ("oauth_version", "1.0"),
            };
            var uri = request.RequestUri;
            var query = uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Select(p => (Uri.UnescapeDataString(p[0]), p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : string.Empty));
            var parameters = string.Join("&", oauth.Concat(query)
                .Select(p => (Key: Utility.UrlEncode(p.Item1), Value: Utility.UrlEncode(p.Item2)))
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value));
            var baseString = request.Method.Method.ToUpperInvariant() + "&"
                + Utility.UrlEncode(uri.GetLeftPart(UriPartial.Path)) + "&" + Utility.UrlEncode(parameters);
            // The key always ends in an empty token secret because the handler takes no token,
            // whereas AsyncOAuth's handler can also sign with an access token's secret.
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Utility.UrlEncode(consumerSecret) + "&")))
            {
                var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
                var header = string.Join(", ", oauth.Append(("oauth_signature", signature))
                    .Select(p => $"{p.Item1}=\"{Utility.UrlEncode(p.Item2)}\""));
                request.Headers.TryAddWithoutValidation("Authorization", "OAuth " + header);
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
