// Plain stand-in for Azure OpenAI models, which cannot run here: chat completions, completions (both also
// streamed as server-sent events) and embeddings, each answer computed from the input. Needs the api-key.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIn;

public static class OpenAi
{
    public static void Map(WebApplication app)
    {
        // Only the api-key header is accepted here; Azure OpenAI also accepts a Microsoft Entra
        // bearer token in the Authorization header.
        var deployment = app.MapGroup("/openai/deployments/{deployment}").AddEndpointFilter(async (context, next) =>
            Keys.Header(context.HttpContext, "api-key", "AzureOpenAiKey") ? await next(context) : Results.Unauthorized());

        deployment.MapPost("/chat/completions", async (HttpContext context) =>
        {
            var request = (await JsonNode.ParseAsync(context.Request.Body))!;
            // Only the last user message is read, so system messages and earlier turns change
            // nothing. A real model answers from the whole conversation.
            var lastUser = request["messages"]!.AsArray().Last(m => (string)m!["role"] == "user")!;
            var text = Limit($"You said: {lastUser["content"]}", request);
            var choices = Enumerable.Range(0, (int?)request["n"] ?? 1).Select(i => (i, text)).ToList();
            return await Answer(context, request, choices,
                (i, t) => new JsonObject { ["index"] = i, ["finish_reason"] = "stop", ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = t } },
                (i, t) => new JsonObject { ["index"] = i, ["delta"] = new JsonObject { ["content"] = t } });
        });

        deployment.MapPost("/completions", async (HttpContext context) =>
        {
            var request = (await JsonNode.ParseAsync(context.Request.Body))!;
            var stops = request["stop"]?.AsArray().Select(s => (string)s).ToList() ?? [];
            var n = (int?)request["n"] ?? 1;
            // prompt is read only as an array here, while the service also takes a single string.
            var choices = request["prompt"]!.AsArray().SelectMany(prompt => Enumerable.Repeat(Stop(Limit($"Completing: {prompt}", request), stops), n))
                .Select((text, i) => (i, text)).ToList();
            Func<int, string, JsonObject> choice = (i, t) => new JsonObject { ["index"] = i, ["text"] = t, ["finish_reason"] = "stop" };
            return await Answer(context, request, choices, choice, choice);
        });

        deployment.MapPost("/embeddings", async (HttpContext context) =>
        {
            var request = (await JsonNode.ParseAsync(context.Request.Body))!;
            var inputs = request["input"] is JsonArray array ? array.Select(i => (string)i).ToList() : [(string)request["input"]];
            // Token counts here are counts of space-separated words, not the model tokens the
            // service reports.
            return Results.Json(new
            {
                @object = "list",
                data = inputs.Select((input, i) => new { @object = "embedding", index = i, embedding = Vector(input) }),
                usage = new { prompt_tokens = inputs.Sum(Words), total_tokens = inputs.Sum(Words) }
            });
        });
    }

    // The whole answer at once, or with "stream": true its text in pieces, one event a word, then [DONE].
    private static async Task<IResult> Answer(HttpContext context, JsonNode request, List<(int Index, string Text)> choices,
        Func<int, string, JsonObject> whole, Func<int, string, JsonObject> piece)
    {
        var id = "cmpl-" + Guid.NewGuid().ToString("N");
        if ((bool?)request["stream"] != true)
        {
            return Results.Json(new JsonObject
            {
                ["id"] = id, ["object"] = "completion", ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["choices"] = new JsonArray(choices.Select(c => (JsonNode)whole(c.Index, c.Text)).ToArray())
            });
        }
        context.Response.ContentType = "text/event-stream";
        foreach (var (index, text) in choices)
        {
            foreach (var word in text.Split(' ').Select((w, i) => i == 0 ? w : " " + w))
            {
                var chunk = new JsonObject { ["id"] = id, ["choices"] = new JsonArray(piece(index, word)) };
                await context.Response.WriteAsync($"data: {chunk.ToJsonString()}\n\n");
                await context.Response.Body.FlushAsync();
            }
        }
        await context.Response.WriteAsync("data: [DONE]\n\n");
        return Results.Empty;
    }

    // max_tokens counts words here.
    private static string Limit(string text, JsonNode request) =>
        string.Join(' ', text.Split(' ').Take((int?)request["max_tokens"] ?? int.MaxValue));

    private static string Stop(string text, List<string> stops)
    {
        foreach (var stop in stops.Where(text.Contains))
        {
            text = text.Substring(0, text.IndexOf(stop, StringComparison.Ordinal));
        }
        return text;
    }

    private static int Words(string text) => text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;

    // 16 values in [-1, 1] from the text's SHA-256: the same text gives the same vector.
    private static float[] Vector(string text) =>
        SHA256.HashData(Encoding.UTF8.GetBytes(text)).Chunk(2).Select(b => (BitConverter.ToUInt16(b) / 32767.5f) - 1f).ToArray();
}
