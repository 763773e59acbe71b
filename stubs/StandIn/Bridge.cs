// Stand-in for the maker's message bridge (GuruBridge), which cannot be had here: a mailbox that keeps each
// posted package for the address in its Address-To header.
using System.Collections.Concurrent;

namespace StandIn;

public static class Bridge
{
    private record Package(string From, string To, byte[] Body);

    private static readonly ConcurrentDictionary<Guid, Package> Packages = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/Send/Post", async (HttpContext context) =>
        {
            using var body = new MemoryStream();
            await context.Request.Body.CopyToAsync(body);
            var id = Guid.NewGuid();
            Packages[id] = new Package(context.Request.Headers["Address"], context.Request.Headers["Address-To"], body.ToArray());
            return Results.Json(new { packageId = id, code = 200 });
        });
        app.MapGet("/Receive/Download", (HttpContext context, Guid packageId) =>
        {
            if (!Packages.TryGetValue(packageId, out var package)) return Results.NotFound();
            context.Response.Headers["Address-From"] = package.From;
            return Results.Bytes(package.Body, "application/octet-stream");
        });
        // The ids of the packages waiting for the caller's Address.
        app.MapGet("/Receive/Packages", (HttpContext context) =>
            Packages.Where(p => p.Value.To == context.Request.Headers["Address"]).Select(p => p.Key).ToList());
    }
}
