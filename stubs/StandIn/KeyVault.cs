// Stand-in for Azure Key Vault certificates, reached as https://{name}.vault.azure.net through the proxy:
// the bearer challenge naming the configured tenant, then import, get and delete of certificates kept in
// memory. Tokens come from the sign-in stand-in.
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

namespace StandIn;

public static class KeyVault
{
    private record Stored(string Version, X509Certificate2 Certificate);

    private static readonly ConcurrentDictionary<(string, string), Stored> Certificates = new();

    public static void Map(WebApplication app)
    {
        var vault = app.MapGroup("/certificates").AddEndpointFilter(async (context, next) =>
        {
            var http = context.HttpContext;
            if (SignIn.Issued(http)) return await next(context);
            http.Response.Headers.WWWAuthenticate =
                $"Bearer authorization=\"https://login.microsoftonline.com/{Keys.Setting(http, "AZURE_TENANT_ID")}\", resource=\"https://vault.azure.net\"";
            return Results.Unauthorized();
        });

        vault.MapPost("/{name}/import", async (HttpContext context, string name) =>
        {
            var body = (await JsonNode.ParseAsync(context.Request.Body))!;
            var certificate = X509CertificateLoader.LoadPkcs12(Convert.FromBase64String((string)body["value"]), (string)body["pwd"]);
            var stored = Certificates[(context.Request.Host.Host, name)] = new Stored(Guid.NewGuid().ToString("N"), certificate);
            return Results.Json(Bundle(context, name, stored));
        });
        // The version segment is ignored: only the latest import is kept, where the vault serves
        // an earlier version by its id.
        vault.MapGet("/{name}/{version?}", (HttpContext context, string name) =>
            Certificates.TryGetValue((context.Request.Host.Host, name), out var stored)
                ? Results.Json(Bundle(context, name, stored))
                : Results.Json(new { error = new { code = "CertificateNotFound", message = $"A certificate with name '{name}' was not found." } }, statusCode: 404));
        // Deleting removes the certificate at once, with no deleted state kept for recovery or
        // purge as the vault keeps.
        vault.MapDelete("/{name}", (HttpContext context, string name) =>
            Certificates.TryRemove((context.Request.Host.Host, name), out var stored)
                ? Results.Json(Bundle(context, name, stored))
                : Results.NotFound());
    }

    private static object Bundle(HttpContext context, string name, Stored stored)
    {
        var vault = $"https://{context.Request.Host.Host}";
        var certificate = stored.Certificate;
        return new
        {
            id = $"{vault}/certificates/{name}/{stored.Version}",
            kid = $"{vault}/keys/{name}/{stored.Version}",
            sid = $"{vault}/secrets/{name}/{stored.Version}",
            x5t = Convert.ToBase64String(certificate.GetCertHash()).TrimEnd('=').Replace('+', '-').Replace('/', '_'),
            cer = Convert.ToBase64String(certificate.RawData),
            attributes = new
            {
                enabled = true,
                nbf = new DateTimeOffset(certificate.NotBefore).ToUnixTimeSeconds(),
                exp = new DateTimeOffset(certificate.NotAfter).ToUnixTimeSeconds()
            },
            policy = new
            {
                id = $"{vault}/certificates/{name}/policy",
                x509_props = new { subject = certificate.Subject },
                issuer = new { name = "Unknown" }
            }
        };
    }
}
