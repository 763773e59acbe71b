// Stand-in for the Azure DevOps Git REST API (the library calls https://dev.azure.com itself; the proxy brings
// it here): repositories in memory, each starting with a "main" branch at an initial commit, refs, pushes
// that add files, and the items they hold. A personal access token in basic auth is required.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace StandIn;

public static class DevOps
{
    private class Repository
    {
        public readonly Dictionary<string, string> Heads = new() { { "main", Commit("initial", "") } };
        public readonly Dictionary<string, Dictionary<string, string>> Files = new() { { "main", new() } };
    }

    private static readonly ConcurrentDictionary<string, Repository> Repositories = new();

    public static void Map(WebApplication app)
    {
        var git = app.MapGroup("/{org}/{project}/_apis/{type}/repositories/{repo}").AddEndpointFilter(async (context, next) =>
        {
            var expected = Convert.ToBase64String(Encoding.ASCII.GetBytes(":" + Keys.Setting(context.HttpContext, "DevOps:AccessToken")));
            return context.HttpContext.Request.Headers.Authorization == "Basic " + expected ? await next(context) : Results.Unauthorized();
        });

        git.MapGet("/refs", (string org, string project, string repo, string filter) =>
        {
            var repository = Get(org, project, repo);
            lock (repository)
            {
                // The filter is matched here as one exact branch name, where the service returns
                // every ref that starts with it.
                var branch = filter.Replace("heads/", "");
                var value = repository.Heads.TryGetValue(branch, out var head)
                    ? new[] { new { name = $"refs/heads/{branch}", objectId = head } }
                    : [];
                return Results.Json(new { value, count = value.Length });
            }
        });

        git.MapPost("/pushes", async (HttpContext context, string org, string project, string repo) =>
        {
            var push = (await JsonNode.ParseAsync(context.Request.Body))!;
            var refUpdate = push["refUpdates"]![0]!;
            var branch = ((string)refUpdate["name"])!.Replace("refs/heads/", "");
            var repository = Get(org, project, repo);
            lock (repository)
            {
                // Unlike Azure DevOps, a push here cannot create a branch: an unknown branch, even
                // with an oldObjectId of zeros, gets a 409.
                if (!repository.Heads.TryGetValue(branch, out var head) || head != (string)refUpdate["oldObjectId"])
                {
                    return Results.Json(new { message = $"The branch {branch} is not at {refUpdate["oldObjectId"]}." }, statusCode: 409);
                }
                var files = repository.Files[branch];
                var changes = push["commits"]![0]!["changes"]!.AsArray();
                foreach (var change in changes)
                {
                    var path = (string)change!["item"]!["path"];
                    // Only add changes are accepted, where the service also edits, deletes and
                    // renames, and only the first ref update and first commit of a push are read.
                    if ((string)change["changeType"] != "add" || files.ContainsKey(path))
                    {
                        return Results.Json(new { message = $"The path '{path}' already exists or the change is not an add." }, statusCode: 409);
                    }
                }
                foreach (var change in changes)
                {
                    files[(string)change!["item"]!["path"]] = (string)change["newContent"]!["content"];
                    head = Commit(head, change.ToJsonString());
                }
                repository.Heads[branch] = head;
                return Results.Json(new { refUpdates = new[] { new { name = $"refs/heads/{branch}", newObjectId = head } } }, statusCode: 201);
            }
        });

        git.MapGet("/items", (string org, string project, string repo, string path, HttpContext context) =>
        {
            var branch = context.Request.Query["versionDescriptor.version"].FirstOrDefault() ?? "main";
            var repository = Get(org, project, repo);
            lock (repository)
            {
                return repository.Files.TryGetValue(branch, out var files) && files.TryGetValue(path, out var content)
                    ? Results.Text(content)
                    : Results.NotFound();
            }
        });
    }

    private static Repository Get(string org, string project, string repo) =>
        Repositories.GetOrAdd($"{org}/{project}/{repo}", _ => new Repository());

    private static string Commit(string parent, string change) =>
        Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(parent + change))).ToLowerInvariant();
}
