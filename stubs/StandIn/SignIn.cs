// Plain stand-in for Microsoft Entra ID sign-in (login.microsoftonline.com's token endpoint) and for the
// Graph "me" call: issues bearer tokens for an authorization code or for client credentials, and answers,
// for a token issued from a code, the user that code stands for.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace StandIn;

public static class SignIn
{
    // access token -> the code it was issued for, or null for client credentials
    private static readonly ConcurrentDictionary<string, string> Tokens = new();

    public static bool Issued(HttpContext context) =>
        Tokens.ContainsKey(context.Request.Headers.Authorization.ToString().Replace("Bearer ", ""));

    public static void Map(WebApplication app)
    {
        app.MapPost("/{tenant}/oauth2/v2.0/token", async (HttpContext context, string tenant) =>
        {
            var form = await context.Request.ReadFormAsync();
            string code = null;
            var valid = form["grant_type"].ToString() switch
            {
                "authorization_code" => form["client_id"] == Keys.Setting(context, "ClientId") &&
                                        form["client_secret"] == Keys.Setting(context, "ClientSecret") &&
                                        !string.IsNullOrEmpty(code = form["code"]),
                "client_credentials" => tenant == Keys.Setting(context, "AZURE_TENANT_ID") &&
                                        form["client_id"] == Keys.Setting(context, "AZURE_CLIENT_ID") &&
                                        form["client_secret"] == Keys.Setting(context, "AZURE_CLIENT_SECRET"),
                _ => false
            };
            if (!valid) return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            Tokens[token] = code;
            return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600, ext_expires_in = 3600 });
        });

        app.MapGet("/me", (HttpContext context) =>
        {
            if (!Tokens.TryGetValue(context.Request.Headers.Authorization.ToString().Replace("Bearer ", ""), out var code) || code == null)
            {
                return Results.Unauthorized();
            }
            // The code names the user as "given.surname".
            var names = code.Split('.', 2).Select(n => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(n)).ToArray();
            return Results.Json(new
            {
                id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(code))).ToString(),
                mail = code.ToLowerInvariant() + "@example.com",
                displayName = string.Join(" ", names),
                givenName = names[0],
                surname = names.Length > 1 ? names[1] : "",
                preferredLanguage = "en-US"
            });
        });
    }
}
