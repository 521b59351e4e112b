// Stand-in for the app's servers: the OIDC sign-in service; it signs in whatever user name it is given, with no password check, and gives each user the roles its settings name ("Roles": { "user": [ "ROLE_…" ] }).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Backend;

/// <summary>
/// Keeps sign-in state in memory for one process: a random RSA key made at start signs every token,
/// and the JWKS endpoint publishes its public half, so tokens from an earlier run no longer verify.
/// Authorize stores a Grant under a one-time code and redirects with it. Token turns a code, a
/// refresh token or a bare user name into a signed access token and ID token, and stores the grant
/// again under a new refresh token. UserOf checks bearer tokens against the same key. Map must run
/// before Claims, because until then settings is null and no roles are given.
/// </summary>
static class Oidc
{
    sealed record Grant(string User, string Client, string RedirectUri, string Nonce, string Challenge, string Scope);

    static readonly RSA Key = RSA.Create(2048);
    static IConfiguration settings;
    static readonly ConcurrentDictionary<string, Grant> Codes = new(), Refresh = new();
    const int Lifetime = 24 * 3600;

    static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    static byte[] Unb64(string s) => Convert.FromBase64String(s.Replace('-', '+').Replace('_', '/').PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
    static string Authority(HttpContext h) => $"{h.Request.Scheme}://{h.Request.Host}/oidc";
    static string Random() => B64(RandomNumberGenerator.GetBytes(24));

    public static void Map(WebApplication app)
    {
        settings = app.Configuration;
        app.MapGet("/oidc/.well-known/openid-configuration", (HttpContext h) =>
        {
            var a = Authority(h);
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = a, ["authorization_endpoint"] = a + "/authorize", ["token_endpoint"] = a + "/token", ["userinfo_endpoint"] = a + "/userinfo",
                ["jwks_uri"] = a + "/.well-known/jwks.json", ["end_session_endpoint"] = a + "/v2/logout", ["response_types_supported"] = new[] { "code" },
                ["subject_types_supported"] = new[] { "public" }, ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                ["scopes_supported"] = new[] { "openid", "profile", "email", "offline_access" },
                ["grant_types_supported"] = new[] { "authorization_code", "refresh_token", "password" },
                ["code_challenge_methods_supported"] = new[] { "S256", "plain" },
                ["token_endpoint_auth_methods_supported"] = new[] { "none", "client_secret_post", "client_secret_basic" },
            });
        });
        app.MapGet("/oidc/.well-known/jwks.json", () =>
        {
            var p = Key.ExportParameters(false);
            return Results.Json(new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = "backend", n = B64(p.Modulus), e = B64(p.Exponent) } } });
        });
        app.MapGet("/oidc/authorize", Authorize);
        app.MapPost("/oidc/token", Token);
        app.MapPost("/oidc/oauth/token", Token);
        app.MapMethods("/oidc/userinfo", new[] { "GET", "POST" }, (HttpContext h) => UserOf(h) is string u ? Results.Json(Claims(h, u)) : Results.Unauthorized());
        app.MapGet("/oidc/v2/logout", Logout);
        app.MapGet("/oidc/logout", Logout);
        app.MapPost("/oidc/dbconnections/change_password", () => Results.Text("We've just sent you an email to reset your password."));
    }

    static IResult Logout(HttpContext h)
    {
        var back = h.Request.Query["returnTo"].ToString();
        return string.IsNullOrEmpty(back) ? Results.Ok() : Results.Redirect(back);
    }

    /// <summary>Signs in the user named by login_hint (or username) and sends the code back to the redirect URI; with no name, a form asks for one.</summary>
    static IResult Authorize(HttpContext h)
    {
        var q = h.Request.Query;
        var user = new[] { "login_hint", "username" }.Select(k => q[k].ToString()).FirstOrDefault(v => v.Length > 0);
        if (user == null)
        {
            var hidden = string.Concat(q.Select(p => $"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(p.Key)}\" value=\"{WebUtility.HtmlEncode(p.Value)}\">"));
            return Results.Content($"<html><body><form method=\"get\" action=\"authorize\">{hidden}User name: <input name=\"login_hint\"><button>Sign in</button></form></body></html>", "text/html");
        }
        var redirect = q["redirect_uri"].ToString();
        var code = Random();
        var challenge = q["code_challenge"].ToString();
        Codes[code] = new Grant(user, q["client_id"], redirect, q["nonce"], challenge.Length == 0 ? null : challenge, q["scope"]);
        var sep = redirect.Contains('?') ? "&" : "?";
        return Results.Redirect($"{redirect}{sep}code={Uri.EscapeDataString(code)}&state={Uri.EscapeDataString(q["state"].ToString())}");
    }

    static IResult Token(HttpContext h)
    {
        var f = h.Request.Form;
        Grant g = null;
        switch (f["grant_type"].ToString())
        {
            // An OAuth 2.0 server requires the redirect_uri and client_id sent here to match those
            // of the authorization request; this stub checks neither.
            case "authorization_code" when Codes.TryRemove(f["code"].ToString(), out g):
                var verifier = f["code_verifier"].ToString();
                // The verifier passes if it equals the challenge or its S256 hash, whichever
                // method was asked for, while a PKCE server applies only the named method.
                if (g.Challenge != null && g.Challenge != verifier && g.Challenge != B64(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))))
                {
                    return Results.Json(new { error = "invalid_grant", error_description = "code_verifier does not match" }, statusCode: 400);
                }
                break;
            case "refresh_token" when Refresh.TryGetValue(f["refresh_token"].ToString(), out g):
                g = g with { Nonce = null };
                break;
            case "password" when f["username"].ToString().Length > 0:
                g = new Grant(f["username"], f["client_id"], null, null, null, f["scope"]);
                break;
            default:
                return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
        }
        var access = Jwt(new JsonObject
        {
            ["iss"] = Authority(h), ["sub"] = g.User, ["aud"] = "backend", ["azp"] = g.Client, ["scope"] = g.Scope ?? "openid", ["name"] = g.User,
            ["iat"] = Now(), ["exp"] = Now() + Lifetime,
        });
        var id = Claims(h, g.User);
        id["aud"] = g.Client;
        id["at_hash"] = B64(SHA256.HashData(Encoding.ASCII.GetBytes(access))[..16]);
        if (g.Nonce?.Length > 0)
        {
            id["nonce"] = g.Nonce;
        }
        var refresh = Random();
        Refresh[refresh] = g;
        return Results.Json(new Dictionary<string, object>
        {
            ["access_token"] = access, ["id_token"] = Jwt(id), ["refresh_token"] = refresh, ["token_type"] = "Bearer",
            ["expires_in"] = Lifetime, ["scope"] = g.Scope ?? "openid",
        });
    }

    static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    /// <summary>The identity claims of a user, with the rider id (stable per name) under both claim namespaces the app reads, and the roles that the settings' "Roles" section gives that user.</summary>
    static JsonObject Claims(HttpContext h, string user)
    {
        var rider = RiderId(user);
        var o = new JsonObject
        {
            ["iss"] = Authority(h), ["sub"] = user, ["name"] = user, ["nickname"] = user.Split('@')[0], ["iat"] = Now(), ["exp"] = Now() + Lifetime,
            ["https://api.lantedor.com/riderId"] = rider, ["https://api.rensarencvc.com/riderId"] = rider,
        };
        if (Email(user) is string email)
        {
            o["email"] = email;
            o["email_verified"] = true;
        }
        var roles = settings?.GetSection("Roles:" + user).GetChildren().Select(r => (JsonNode)r.Value).ToArray() ?? Array.Empty<JsonNode>();
        if (roles.Length > 0)
        {
            o["https://api.lantedor.com/roles"] = new JsonArray(roles);
        }
        return o;
    }

    /// <summary>A user's rider id, the same at each sign-in.</summary>
    public static string RiderId(string user) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(user))).ToString();

    /// <summary>A user's e-mail: the user name when it is an address, else none.</summary>
    public static string Email(string user) => user.Contains('@') ? user : null;

    static string Jwt(JsonObject payload)
    {
        var head = B64(Encoding.UTF8.GetBytes("{\"alg\":\"RS256\",\"typ\":\"JWT\",\"kid\":\"backend\"}")) + "." + B64(Encoding.UTF8.GetBytes(payload.ToJsonString()));
        return head + "." + B64(Key.SignData(Encoding.ASCII.GetBytes(head), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    /// <summary>The user named by the request's bearer token (one this service issued and not expired), else null.</summary>
    public static string UserOf(HttpContext h)
    {
        var auth = h.Request.Headers.Authorization.ToString();
        var parts = auth.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim().Split('.') : null;
        try
        {
            if (parts?.Length != 3 || !Key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), Unb64(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                return null;
            }
            var claims = JsonNode.Parse(Unb64(parts[1])).AsObject();
            return (long)claims["exp"] > Now() ? (string)claims["sub"] : null;
        }
        catch (Exception e) when (e is FormatException or JsonException)
        {
            return null;
        }
    }
}
