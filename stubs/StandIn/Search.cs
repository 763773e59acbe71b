// Stand-in for Azure AI Search (Cognitive Search), reached over https since the SDK refuses http: index
// definitions and their documents in memory, the index actions by the key field, and a search that returns
// the documents whose string fields contain the search text. Needs the api-key header.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandIn;

public static class Search
{
    private class Index
    {
        public JsonObject Definition;
        public readonly Dictionary<string, JsonObject> Documents = new();
        public string Key => (string)Definition["fields"]!.AsArray().First(f => (bool?)f!["key"] == true)!["name"];
    }

    private record ActionResult(string key, bool status, string errorMessage, int statusCode);

    private static readonly ConcurrentDictionary<string, Index> Indexes = new();

    public static void Map(WebApplication app)
    {
        // Only the api-key header is checked; the service also accepts a Microsoft Entra bearer
        // token.
        var search = app.MapGroup("").AddEndpointFilter(async (context, next) =>
            Keys.Header(context.HttpContext, "api-key", "Search:ApiKey") ? await next(context) : Results.Unauthorized());

        search.MapGet("/indexes('{name}')", (string name) =>
            Indexes.TryGetValue(name, out var index) ? Results.Json(index.Definition) : Missing(name));
        search.MapPost("/indexes", async (HttpContext context) =>
        {
            var definition = (await JsonNode.ParseAsync(context.Request.Body))!.AsObject();
            var name = (string)definition["name"];
            return Invalid(definition) ?? (Indexes.TryAdd(name, new Index { Definition = definition })
                ? Results.Json(definition, statusCode: 201)
                : Error(409, $"The index '{name}' already exists."));
        });
        search.MapPut("/indexes('{name}')", async (HttpContext context, string name) =>
        {
            var definition = (await JsonNode.ParseAsync(context.Request.Body))!.AsObject();
            if (Invalid(definition) is { } invalid) return invalid;
            var created = !Indexes.ContainsKey(name);
            Indexes.GetOrAdd(name, _ => new Index()).Definition = definition;
            return Results.Json(definition, statusCode: created ? 201 : 200);
        });
        search.MapDelete("/indexes('{name}')", (string name) =>
            Indexes.TryRemove(name, out _) ? Results.NoContent() : Missing(name));

        search.MapPost("/indexes('{name}')/docs/search.index", async (HttpContext context, string name) =>
        {
            if (!Indexes.TryGetValue(name, out var index)) return Missing(name);
            var actions = (await JsonNode.ParseAsync(context.Request.Body))!["value"]!.AsArray();
            var results = new List<ActionResult>();
            lock (index)
            {
                foreach (var action in actions.Select(a => a!.AsObject()))
                {
                    var kind = (string)action["@search.action"] ?? "upload";
                    action.Remove("@search.action");
                    var key = (string)action[index.Key];
                    var status = key == null ? 400 : kind switch
                    {
                        "upload" => Store(index, key, action, false),
                        "mergeOrUpload" => Store(index, key, action, true),
                        "merge" => index.Documents.ContainsKey(key) ? Store(index, key, action, true) : 404,
                        "delete" => Delete(index, key),
                        _ => 400
                    };
                    results.Add(new ActionResult(key, status < 300, status < 300 ? null : $"The action failed with {status}.", status));
                }
            }
            return Results.Json(new { value = results }, statusCode: results.All(r => r.status) ? 200 : 207);
        });
        search.MapPost("/indexes('{name}')/docs/search.post.search", async (HttpContext context, string name) =>
        {
            if (!Indexes.TryGetValue(name, out var index)) return Missing(name);
            // Only search, top and count are read. Filter, select, orderby, skip and the rest,
            // which the service applies, are ignored here.
            var request = (await JsonNode.ParseAsync(context.Request.Body))!;
            var text = ((string)request["search"] ?? "").Trim();
            List<JsonObject> found;
            lock (index)
            {
                // This is a case-insensitive substring match over every string field, whatever its
                // searchable setting, with a fixed score of 1.0. The service instead runs analyzed
                // full-text search and ranks hits by relevance.
                found = index.Documents.Values.Where(d => text is "" or "*" || d.Any(p =>
                    p.Value is JsonValue v && v.TryGetValue<string>(out var s) && s.Contains(text, StringComparison.OrdinalIgnoreCase))).ToList();
            }
            var answer = new JsonObject
            {
                ["value"] = new JsonArray(found.Take((int?)request["top"] ?? 50).Select(d =>
                {
                    var hit = d.DeepClone().AsObject();
                    hit["@search.score"] = 1.0;
                    return (JsonNode)hit;
                }).ToArray())
            };
            if ((bool?)request["count"] == true) answer["@odata.count"] = found.Count;
            return Results.Json(answer);
        });
    }

    private static int Store(Index index, string key, JsonObject document, bool merge)
    {
        var created = !index.Documents.TryGetValue(key, out var stored);
        if (!merge || created) stored = new JsonObject();
        foreach (var (property, value) in document.ToList())
        {
            stored[property] = value?.DeepClone();
        }
        index.Documents[key] = stored;
        return created ? 201 : 200;
    }

    private static int Delete(Index index, string key)
    {
        index.Documents.Remove(key);
        return 200;
    }

    private static IResult Missing(string name) => Error(404, $"No index with the name '{name}' was found.");

    private static IResult Invalid(JsonObject definition)
    {
        var fields = definition["fields"]?.AsArray().Select(f => f!).ToList() ?? [];
        // The key field's type is not checked here; the service requires it to be Edm.String.
        if (fields.Count(f => (bool?)f["key"] == true) != 1) return Error(400, "The index must have exactly one key field.");
        var twice = fields.GroupBy(f => (string)f["name"]).FirstOrDefault(g => g.Count() > 1);
        return twice == null ? null : Error(400, $"The field '{twice.Key}' is defined more than once.");
    }

    private static IResult Error(int status, string message) =>
        Results.Json(new { error = new { code = status.ToString(), message } }, statusCode: status);
}
