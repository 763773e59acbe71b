// Stand-in for Azure App Configuration: a plain key-value store seeded from appconfig.json beside this file.
// The SDK signs its requests with HMAC; the signature is not checked.
using System.Collections.Concurrent;
using System.Text.Json;

namespace StandIn;

public static class AppConfiguration
{
    public record Setting(string key, string label, string value, string etag, string content_type);

    private static readonly ConcurrentDictionary<(string, string), Setting> Store = new();

    public static void Map(WebApplication app)
    {
        foreach (var seed in JsonSerializer.Deserialize<List<Setting>>(File.ReadAllText("appconfig.json")))
        {
            Put(seed.key, seed.label, seed.value, seed.content_type);
        }

        // Every match comes back in a single response, without the @nextLink paging the real
        // service uses for long lists.
        app.MapGet("/kv", (string key, string label) => Results.Json(new
        {
            items = Store.Values.Where(s => Matches(key, s.key) && LabelMatches(label, s.label)).OrderBy(s => s.key)
        }));
        app.MapGet("/kv/{key}", (HttpContext context, string key, string label) =>
        {
            if (!Store.TryGetValue((key, label == "\0" ? null : label), out var setting)) return Results.NotFound();
            if (context.Request.Headers.IfNoneMatch.ToString().Trim('"') == setting.etag) return Results.StatusCode(304);
            context.Response.Headers.ETag = $"\"{setting.etag}\"";
            return Results.Json(setting);
        });
        // The write ignores If-Match and If-None-Match, which the real service checks before
        // writing.
        app.MapPut("/kv/{key}", async (HttpContext context, string key, string label) =>
        {
            var body = await JsonSerializer.DeserializeAsync<JsonElement>(context.Request.Body);
            var contentType = body.TryGetProperty("content_type", out var type) ? type.GetString() : null;
            return Results.Json(Put(key, string.IsNullOrEmpty(label) ? null : label, body.GetProperty("value").GetString(), contentType));
        });
    }

    private static Setting Put(string key, string label, string value, string contentType) =>
        Store[(key, label)] = new Setting(key, label, value, Guid.NewGuid().ToString("N"), contentType);

    private static bool Matches(string filter, string key) =>
        string.IsNullOrEmpty(filter) || filter.Split(',').Any(f => f.EndsWith('*') ? key.StartsWith(f.TrimEnd('*')) : key == f);

    private static bool LabelMatches(string filter, string label) =>
        filter == "*" || (string.IsNullOrEmpty(filter) || filter == "\0" ? label == null : label == filter);
}
