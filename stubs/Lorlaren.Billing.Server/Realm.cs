// Stand-in for the portal's Keycloak realm: a minimal OpenID Connect provider under /realms/{realm}/
// (authorization code flow with PKCE S256, RS256-signed id tokens, opaque access tokens, userinfo, JWKS, logout).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Extensions.Primitives;
using static System.Buffers.Text.Base64Url;

namespace Lorlaren.Billing.Server;

public sealed class Realm(BillingData data, TimeSpan tokenLifetime)
{
    const string SessionCookie = "KEYCLOAK_SESSION";
    static readonly TimeSpan CodeLifetime = TimeSpan.FromSeconds(60);

    /// <summary>
    /// A session here has no lifetime and lasts until logout or until the server stops, whereas
    /// Keycloak ends sessions after the realm's idle and maximum timeouts.
    /// </summary>
    record Session(string Username, DateTimeOffset AuthTime);
    record Code(string ClientId, string RedirectUri, string? Nonce, string Challenge, string? Scope, string Sid, DateTimeOffset Expires);
    record AccessToken(string Username, string Sid, DateTimeOffset Expires);

    /// <summary>
    /// The signing key is created with each Realm and held only in memory, so its key and kid
    /// change whenever the server starts and id tokens signed before no longer verify; Keycloak
    /// keeps a realm's keys across restarts.
    /// </summary>
    readonly RSA rsa = RSA.Create(2048);
    readonly string kid = NewId();
    readonly ConcurrentDictionary<string, Session> sessions = new();
    readonly ConcurrentDictionary<string, Code> codes = new();
    readonly ConcurrentDictionary<string, AccessToken> tokens = new();

    static string NewId() => EncodeToString(RandomNumberGenerator.GetBytes(24));
    static DateTimeOffset Now => DateTimeOffset.UtcNow;

    User? FindUser(string? username) =>
        data.Users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));

    /// <summary>The user of a live access token in the Authorization header, or null.</summary>
    public User? UserFromBearer(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
        var token = header["Bearer ".Length..].Trim();
        // Access tokens here are opaque random ids, valid only while this dictionary holds them,
        // not the signed JWTs Keycloak issues, so no other service can check them on its own.
        if (!tokens.TryGetValue(token, out var live)) return null;
        if (live.Expires > Now) return FindUser(live.Username);
        tokens.TryRemove(token, out _);
        return null;
    }

    public void Map(IEndpointRouteBuilder app)
    {
        var realm = app.MapGroup("/realms/{realm}");
        realm.MapGet(".well-known/openid-configuration", (HttpRequest request, string realm) =>
        {
            var issuer = Issuer(request, realm);
            var endpoint = $"{issuer}/protocol/openid-connect";
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = issuer,
                ["authorization_endpoint"] = $"{endpoint}/auth",
                ["token_endpoint"] = $"{endpoint}/token",
                ["userinfo_endpoint"] = $"{endpoint}/userinfo",
                ["jwks_uri"] = $"{endpoint}/certs",
                ["end_session_endpoint"] = $"{endpoint}/logout",
                ["response_types_supported"] = new[] { "code" },
                ["subject_types_supported"] = new[] { "public" },
                ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                ["code_challenge_methods_supported"] = new[] { "S256" },
                ["grant_types_supported"] = new[] { "authorization_code" },
                ["scopes_supported"] = new[] { "openid", "profile", "email", "roles" },
            });
        });

        var oidc = realm.MapGroup("protocol/openid-connect");
        oidc.MapGet("auth", (HttpContext ctx, string realm) =>
        {
            var p = Params(ctx.Request.Query);
            if (BadAuthRequest(ctx.Request, p) is { } error) return Results.BadRequest(error);
            if (ctx.Request.Cookies[SessionCookie] is { } sid && sessions.TryGetValue(sid, out var s) && FindUser(s.Username) is not null)
                return IssueCode(p, sid);
            if (p.GetValueOrDefault("prompt") == "none")
                return Results.Redirect(AppendQuery(p["redirect_uri"], ("error", "login_required"), ("state", p.GetValueOrDefault("state"))));
            return LoginPage(realm, p, null, null);
        });

        oidc.MapPost("auth", async (HttpContext ctx, string realm) =>
        {
            var form = await ctx.Request.ReadFormAsync();
            var p = Params(form.Where(f => f.Key is not ("username" or "password")));
            if (BadAuthRequest(ctx.Request, p) is { } error) return Results.BadRequest(error);
            var user = FindUser(form["username"]);
            if (user is null || user.Password != form["password"])
                return LoginPage(realm, p, form["username"], "Invalid username or password.");
            var sid = NewId();
            sessions[sid] = new Session(user.Username, Now);
            ctx.Response.Cookies.Append(SessionCookie, sid, new CookieOptions
                { HttpOnly = true, Path = "/realms/", SameSite = SameSiteMode.Lax, Secure = ctx.Request.IsHttps });
            return IssueCode(p, sid);
        });

        oidc.MapPost("token", async (HttpRequest request, string realm) =>
        {
            var invalid = Results.Json(new { error = "invalid_grant" }, statusCode: StatusCodes.Status400BadRequest);
            if (!request.HasFormContentType) return invalid;
            var form = await request.ReadFormAsync();
            string? verifier = form["code_verifier"];
            // Only the authorization_code grant is accepted and the reply carries no
            // refresh_token, unlike Keycloak, which also issues refresh tokens and takes the
            // refresh_token grant.
            if (form["grant_type"] != "authorization_code" || string.IsNullOrEmpty(verifier)
                || !codes.TryRemove(form["code"].ToString(), out var code) || code.Expires < Now
                || code.ClientId != form["client_id"] || code.RedirectUri != form["redirect_uri"]
                || EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) != code.Challenge
                || !sessions.TryGetValue(code.Sid, out var session) || FindUser(session.Username) is not { } user)
                return invalid;

            var accessToken = NewId();
            tokens[accessToken] = new AccessToken(user.Username, code.Sid, Now + tokenLifetime);
            var claims = UserClaims(user);
            claims["iss"] = Issuer(request, realm);
            claims["aud"] = code.ClientId;
            claims["azp"] = code.ClientId;
            claims["iat"] = Now.ToUnixTimeSeconds();
            claims["exp"] = (Now + tokenLifetime).ToUnixTimeSeconds();
            claims["auth_time"] = session.AuthTime.ToUnixTimeSeconds();
            claims["sid"] = code.Sid;
            if (code.Nonce is not null) claims["nonce"] = code.Nonce;
            return Results.Json(new
            {
                access_token = accessToken, token_type = "Bearer", expires_in = (int)tokenLifetime.TotalSeconds,
                id_token = SignJwt(claims), scope = code.Scope ?? "openid",
            });
        });

        // Without realm_access: oidc-client 1.x merges userinfo into the id token's claims and would turn two equal
        // realm_access objects into an array [{roles},{roles}], which the client's KeycloakClaimsPrincipalFactory skips.
        oidc.MapGet("userinfo", (HttpRequest request) => UserFromBearer(request) is { } user
            ? Results.Json(UserClaims(user).Where(c => c.Key != "realm_access").ToDictionary())
            : Results.Unauthorized());

        oidc.MapGet("certs", () =>
        {
            var key = rsa.ExportParameters(false);
            return Results.Json(new { keys = new[] { new
                { kty = "RSA", use = "sig", alg = "RS256", kid, n = EncodeToString(key.Modulus), e = EncodeToString(key.Exponent) } } });
        });

        oidc.MapGet("logout", (HttpContext ctx) =>
        {
            var q = ctx.Request.Query;
            string? redirect = q["post_logout_redirect_uri"];
            if (!string.IsNullOrEmpty(redirect) && !SameOrigin(ctx.Request, redirect))
                return Results.BadRequest("post_logout_redirect_uri must be on this site's origin.");
            foreach (var sid in new[] { ctx.Request.Cookies[SessionCookie], SidOf(q["id_token_hint"]) }.OfType<string>())
            {
                sessions.TryRemove(sid, out _);
                foreach (var token in tokens.Where(t => t.Value.Sid == sid)) tokens.TryRemove(token.Key, out _);
            }
            ctx.Response.Cookies.Delete(SessionCookie, new CookieOptions { Path = "/realms/" });
            return string.IsNullOrEmpty(redirect)
                ? Results.Content("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Signed out</title></head>"
                                  + "<body><p>You are signed out.</p></body></html>", "text/html; charset=utf-8")
                : Results.Redirect(AppendQuery(redirect, ("state", q["state"])));
        });
    }

    static string Issuer(HttpRequest request, string realm) => $"{request.Scheme}://{request.Host}{request.PathBase}/realms/{realm}";

    static Dictionary<string, string> Params(IEnumerable<KeyValuePair<string, StringValues>> values) =>
        values.ToDictionary(kv => kv.Key, kv => kv.Value.ToString());

    static bool SameOrigin(HttpRequest request, string uri) =>
        Uri.TryCreate(uri, UriKind.Absolute, out var target) && Uri.TryCreate($"{request.Scheme}://{request.Host}", UriKind.Absolute, out var self)
        && target.Scheme == self.Scheme && string.Equals(target.Host, self.Host, StringComparison.OrdinalIgnoreCase) && target.Port == self.Port;

    /// <summary>
    /// Any non-empty client_id is taken and the redirect_uri need only share this site's origin,
    /// whereas Keycloak rejects unknown clients and matches each client's registered redirect URIs;
    /// PKCE is also always required here, and only with S256.
    /// </summary>
    static string? BadAuthRequest(HttpRequest request, Dictionary<string, string> p) =>
        string.IsNullOrEmpty(p.GetValueOrDefault("client_id")) ? "client_id is required."
        : !SameOrigin(request, p.GetValueOrDefault("redirect_uri") ?? "") ? "redirect_uri must be on this site's origin."
        : p.GetValueOrDefault("response_type") != "code" ? "Only response_type=code is supported."
        : string.IsNullOrEmpty(p.GetValueOrDefault("code_challenge")) || p.GetValueOrDefault("code_challenge_method") != "S256"
            ? "PKCE with code_challenge_method=S256 is required."
        : null;

    static string AppendQuery(string uri, params (string Key, string? Value)[] values)
    {
        var query = string.Join("&", values.Where(v => !string.IsNullOrEmpty(v.Value))
            .Select(v => $"{Uri.EscapeDataString(v.Key)}={Uri.EscapeDataString(v.Value!)}"));
        return query == "" ? uri : uri + (uri.Contains('?') ? "&" : "?") + query;
    }

    IResult IssueCode(Dictionary<string, string> p, string sid)
    {
        var code = NewId();
        codes[code] = new Code(p["client_id"], p["redirect_uri"], p.GetValueOrDefault("nonce"), p["code_challenge"],
                               p.GetValueOrDefault("scope"), sid, Now + CodeLifetime);
        return Results.Redirect(AppendQuery(p["redirect_uri"], ("code", code), ("state", p.GetValueOrDefault("state"))));
    }

    static IResult LoginPage(string realm, Dictionary<string, string> p, string? username, string? error)
    {
        var html = HtmlEncoder.Default;
        var hidden = string.Concat(p.Select(kv => $"<input type=\"hidden\" name=\"{html.Encode(kv.Key)}\" value=\"{html.Encode(kv.Value)}\">"));
        var message = error is null ? "" : $"<p style=\"color:#b00020\">{html.Encode(error)}</p>";
        return Results.Content($"""
            <!DOCTYPE html><html><head><meta charset="utf-8"><title>Sign in to {html.Encode(realm)}</title></head>
            <body style="font-family:sans-serif;max-width:22em;margin:4em auto"><h1>Sign in</h1>{message}
            <form method="post" action="auth">{hidden}
            <p><label>Username<br><input name="username" value="{html.Encode(username ?? "")}" autofocus required></label></p>
            <p><label>Password<br><input type="password" name="password" required></label></p>
            <p><button type="submit">Sign in</button></p></form></body></html>
            """, "text/html; charset=utf-8");
    }

    /// <summary>
    /// sub is the username here, while Keycloak sets sub to the user's internal id.
    /// </summary>
    static Dictionary<string, object?> UserClaims(User u) => new()
    {
        ["sub"] = u.Username,
        ["preferred_username"] = u.Username,
        ["given_name"] = u.FirstName,
        ["family_name"] = u.LastName,
        ["name"] = $"{u.FirstName} {u.LastName}".Trim(),
        ["email"] = u.Email,
        ["realm_access"] = new { roles = u.Roles ?? [] },
    };

    string SignJwt(Dictionary<string, object?> claims)
    {
        var header = EncodeToString(JsonSerializer.SerializeToUtf8Bytes(new { alg = "RS256", typ = "JWT", kid }));
        var payload = EncodeToString(JsonSerializer.SerializeToUtf8Bytes(claims.Where(c => c.Value is not null).ToDictionary()));
        var signature = rsa.SignData(Encoding.ASCII.GetBytes($"{header}.{payload}"), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return $"{header}.{payload}.{EncodeToString(signature)}";
    }

    // The sid of an id token this realm signed (the logout id_token_hint), or null.
    string? SidOf(string? jwt)
    {
        var parts = jwt?.Split('.');
        if (parts is not { Length: 3 }) return null;
        try
        {
            if (!rsa.VerifyData(Encoding.ASCII.GetBytes($"{parts[0]}.{parts[1]}"), DecodeFromChars(parts[2]),
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) return null;
            using var doc = JsonDocument.Parse(DecodeFromChars(parts[1]));
            return doc.RootElement.TryGetProperty("sid", out var sid) ? sid.GetString() : null;
        }
        catch (FormatException) { return null; }
    }
}
