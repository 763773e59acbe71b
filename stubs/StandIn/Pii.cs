// Stand-in for the Azure AI Language PII entity recognition (analyze-text, kind PiiEntityRecognition): finds
// e-mail addresses, phone numbers and IPv4 addresses by pattern, each with a fixed confidence per category,
// and masks them with '*' in redactedText. Needs the Ocp-Apim-Subscription-Key header.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StandIn;

public static class Pii
{
    private static readonly (string Category, Regex Pattern, double Score)[] Recognizers =
    [
        ("Email", new Regex(@"[\w.+-]+@[\w-]+(\.[\w-]+)+"), 0.8),
        ("IPAddress", new Regex(@"\b\d{1,3}(\.\d{1,3}){3}\b"), 0.65),
        ("PhoneNumber", new Regex(@"\+?\(?\d{2,4}\)?[ -]?\d{3}[ -]?\d{3,4}\b"), 0.6)
    ];

    public static void Map(WebApplication app)
    {
        app.MapPost("/language/{operation}", async (HttpContext context, string operation) =>
        {
            if (!Keys.Header(context, "Ocp-Apim-Subscription-Key", "AzurePiiEntityRecognitionKey")) return Results.Unauthorized();
            var request = (await JsonNode.ParseAsync(context.Request.Body))!;
            if (operation != ":analyze-text" || (string)request["kind"] != "PiiEntityRecognition") return Results.BadRequest();
            // The request's parameters, such as piiCategories, are not read here, while the
            // service limits what it reports by them.
            var documents = request["analysisInput"]!["documents"]!.AsArray().Select(document =>
            {
                var text = (string)document!["text"];
                var redacted = text.ToCharArray();
                var entities = new List<object>();
                foreach (var (category, pattern, score) in Recognizers)
                {
                    foreach (Match match in pattern.Matches(text))
                    {
                        if (redacted.AsSpan(match.Index, match.Length).Contains('*')) continue;
                        Array.Fill(redacted, '*', match.Index, match.Length);
                        entities.Add(new { text = match.Value, category, offset = match.Index, length = match.Length, confidenceScore = score });
                    }
                }
                return new { id = (string)document["id"], redactedText = new string(redacted), entities, warnings = Array.Empty<object>() };
            });
            return Results.Json(new
            {
                kind = "PiiEntityRecognitionResults",
                results = new { documents, errors = Array.Empty<object>(), modelVersion = "stand-in" }
            });
        });
    }
}
