// Stand-in for an Azure Event Grid topic: checks the aeg-sas-key header and keeps the events posted to each
// path, which a GET on the same path reads back.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandIn;

public static class EventGrid
{
    private static readonly ConcurrentDictionary<string, JsonArray> Topics = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/eventgrid/{**path}", async (HttpContext context, string path) =>
        {
            if (!Keys.Header(context, "aeg-sas-key", "EventGrid:Topic:Key")) return Results.Unauthorized();
            var events = (await JsonNode.ParseAsync(context.Request.Body))!.AsArray();
            var topic = Topics.GetOrAdd(path, _ => new JsonArray());
            lock (topic)
            {
                foreach (var e in events.ToList())
                {
                    events.Remove(e);
                    topic.Add(e);
                }
            }
            return Results.Ok();
        });
        app.MapGet("/eventgrid/{**path}", (string path) =>
            Results.Text(Topics.GetOrAdd(path, _ => new JsonArray()).ToJsonString(), "application/json"));
    }
}
