// Front for cosmosdb-server, the Cosmos DB emulator that stubs/run starts on 127.0.0.1:18081. It hands every
// request on unchanged except what cosmosdb-server cannot do: bulk batch requests (binary HybridRow, see
// CosmosBatch.cs) are performed as ordinary REST calls, queries ending in OFFSET n LIMIT m are asked without
// the clause and cut here, the account document points the SDK back at this front, and the addresses of a
// partition are those of the replica stand-in (CosmosReplica.cs).
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StandIn;

public static class CosmosFront
{
    public const int Port = 18082;
    private const string Server = "http://127.0.0.1:18081";

    private static readonly HttpClient Client = new(new SocketsHttpHandler { UseProxy = false });
    private static readonly Regex OffsetLimit = new(@"^(.*?)\s+OFFSET\s+(\d+)\s+LIMIT\s+(\d+)\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);

    public static async Task Forward(HttpContext context)
    {
        using var body = new MemoryStream();
        await context.Request.Body.CopyToAsync(body);
        body.Position = 0;
        if (context.Request.Headers["x-ms-cosmos-is-batch-request"] == "True")
        {
            await Batch(context, await CosmosBatch.Read(body));
            return;
        }
        if (context.Request.Path.Value!.EndsWith("/addresses/") && context.Request.Query.ContainsKey("$resolveFor"))
        {
            await Addresses(context);
            return;
        }
        var payload = body.ToArray();
        var page = context.Request.ContentType?.StartsWith("application/query+json") == true ? StripOffsetLimit(ref payload) : null;
        var request = new HttpRequestMessage(new HttpMethod(context.Request.Method), Server + context.Request.Path + context.Request.QueryString);
        request.Content = new ByteArrayContent(payload);
        foreach (var (name, value) in context.Request.Headers)
        {
            // A query cut here is asked for as one page.
            if (name is "Host" or "Content-Length" || (page != null && name is "x-ms-max-item-count" or "x-ms-continuation")) continue;
            if (!request.Headers.TryAddWithoutValidation(name, value.ToArray())) request.Content.Headers.TryAddWithoutValidation(name, value.ToArray());
        }
        using var response = await Client.SendAsync(request);
        var answer = await response.Content.ReadAsByteArrayAsync();
        CopyHeaders(context, response);
        if (context.Request.Path == "/")
        {
            answer = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(answer).Replace("https://127.0.0.1:18081", $"http://127.0.0.1:{Port}"));
        }
        if (page != null && response.IsSuccessStatusCode)
        {
            var result = JsonNode.Parse(answer)!;
            var documents = result["Documents"]!.AsArray().Skip(page.Value.Skip).Take(page.Value.Take).Select(d => d!.DeepClone()).ToArray();
            result["Documents"] = new JsonArray(documents);
            result["_count"] = documents.Length;
            answer = Encoding.UTF8.GetBytes(result.ToJsonString());
            context.Response.Headers["x-ms-item-count"] = documents.Length.ToString();
            context.Response.Headers.Remove("x-ms-continuation");
        }
        if (answer.Length > 0 && context.Response.StatusCode is not (204 or 304)) await context.Response.Body.WriteAsync(answer);
    }

    // A Direct-mode client asks where the replicas of a partition are: one primary, the RNTBD stand-in.
    private static async Task Addresses(HttpContext context)
    {
        var address = new JsonObject
        {
            ["isPrimary"] = true,
            ["protocol"] = "rntbd",
            ["physcialUri"] = $"rntbd://127.0.0.1:{CosmosReplica.Port}/apps/a/services/s/partitions/p/replicas/1p/",
            ["partitionIndex"] = "0",
            ["partitionKeyRangeId"] = context.Request.Query["$partitionKeyRangeIds"].ToString()
        };
        await context.Response.WriteAsJsonAsync(new JsonObject { ["_rid"] = "", ["Addresss"] = new JsonArray(address), ["_count"] = 1 });
    }

    // cosmosdb-server's parser rejects OFFSET n LIMIT m: the clause is taken off the query and applied here.
    private static (int Skip, int Take)? StripOffsetLimit(ref byte[] payload)
    {
        var query = JsonNode.Parse(payload)!;
        var match = OffsetLimit.Match((string)query["query"] ?? "");
        if (!match.Success) return null;
        query["query"] = match.Groups[1].Value;
        payload = Encoding.UTF8.GetBytes(query.ToJsonString());
        return (int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value));
    }

    // Each operation becomes the REST call that does its work; the answer holds one result per operation,
    // in order, with 207 when any of them failed.
    private static async Task Batch(HttpContext context, List<CosmosBatch.Operation> operations)
    {
        var outcomes = new List<CosmosBatch.Outcome>();
        foreach (var operation in operations)
        {
            var (method, path) = operation.Type switch
            {
                0 or 20 => (HttpMethod.Post, context.Request.Path.ToString()),
                2 => (HttpMethod.Get, $"{context.Request.Path}/{operation.Id}"),
                4 => (HttpMethod.Delete, $"{context.Request.Path}/{operation.Id}"),
                5 => (HttpMethod.Put, $"{context.Request.Path}/{operation.Id}"),
                _ => throw new NotSupportedException($"Batch operation {operation.Type} is not supported by the stand-in.")
            };
            var request = new HttpRequestMessage(method, Server + path);
            if (operation.Body != null) request.Content = new ByteArrayContent(operation.Body) { Headers = { { "Content-Type", "application/json" } } };
            request.Headers.Add("x-ms-documentdb-partitionkey", operation.PartitionKey);
            request.Headers.Add("x-ms-documentdb-query-enablecrosspartition", "True");
            if (operation.Type == 20) request.Headers.Add("x-ms-documentdb-is-upsert", "True");
            if (operation.IfMatch != null) request.Headers.TryAddWithoutValidation("If-Match", operation.IfMatch);
            using var response = await Client.SendAsync(request);
            var answer = await response.Content.ReadAsByteArrayAsync();
            var success = response.IsSuccessStatusCode && answer.Length > 0;
            outcomes.Add(new CosmosBatch.Outcome((int)response.StatusCode, response.Headers.ETag?.Tag, success ? answer : null));
        }
        context.Response.StatusCode = outcomes.All(o => o.Status < 300) ? 200 : 207;
        context.Response.ContentType = "application/octet-stream";
        context.Response.Headers["x-ms-request-charge"] = outcomes.Count.ToString();
        using var body = new MemoryStream();
        await CosmosBatch.Write(body, outcomes);
        await context.Response.Body.WriteAsync(body.ToArray());
    }

    private static void CopyHeaders(HttpContext context, HttpResponseMessage response)
    {
        context.Response.StatusCode = (int)response.StatusCode;
        foreach (var (name, values) in response.Headers.Concat(response.Content.Headers))
        {
            if (name is "Transfer-Encoding" or "Content-Length" or "Connection") continue;
            context.Response.Headers[name] = values.ToArray();
        }
    }
}
