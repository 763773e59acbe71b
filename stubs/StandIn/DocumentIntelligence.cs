// Plain stand-in for Azure AI Document Intelligence, since OCR cannot run here: reads the posted document as
// UTF-8 text. A form feed splits pages, each text line is a line, a line starting "[x]" or "[ ]" is also a
// selected or unselected selection mark, and consecutive lines holding '|' form a table. The analysis is a
// long-running operation: 202 with an Operation-Location, then the result there.
using System.Collections.Concurrent;
using System.Text;

namespace StandIn;

public static class DocumentIntelligence
{
    private static readonly ConcurrentDictionary<Guid, object> Analyses = new();

    public static void Map(WebApplication app)
    {
        var models = app.MapGroup("/formrecognizer/documentModels").AddEndpointFilter(async (context, next) =>
            Keys.Header(context.HttpContext, "Ocp-Apim-Subscription-Key", "AzureDocumentIntelligenceKey") ? await next(context) : Results.Unauthorized());

        models.MapPost("/{model}:analyze", async (HttpContext context, string model) =>
        {
            // The body is read as UTF-8 text whatever its type, where the service takes a binary
            // document or JSON naming a URL or base64 source.
            using var reader = new StreamReader(context.Request.Body, Encoding.UTF8);
            var content = await reader.ReadToEndAsync();
            var id = Guid.NewGuid();
            // The result is stored complete, so the first poll already reads succeeded, where the
            // service may first report notStarted or running.
            Analyses[id] = Analyze(model, content, context.Request.Query["api-version"]);
            context.Response.Headers["Operation-Location"] =
                $"https://{context.Request.Host}/formrecognizer/documentModels/{model}/analyzeResults/{id}?api-version={context.Request.Query["api-version"]}";
            return Results.StatusCode(202);
        });
        models.MapGet("/{model}/analyzeResults/{id:guid}", (Guid id) =>
            Analyses.TryGetValue(id, out var result) ? Results.Json(result) : Results.NotFound());
    }

    private static object Analyze(string model, string content, string apiVersion)
    {
        var pages = new List<object>();
        var tables = new List<object>();
        var offset = 0;
        foreach (var (pageText, pageIndex) in content.Split('\f').Select((p, i) => (p, i)))
        {
            var lines = new List<object>();
            var marks = new List<object>();
            var tableRows = new List<(string Text, int Offset, int Line)>();
            var pageLines = pageText.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            var lineOffset = offset;
            for (var i = 0; i <= pageLines.Count; i++)
            {
                var line = i < pageLines.Count ? pageLines[i] : null;
                if (line != null && line.Contains('|'))
                {
                    tableRows.Add((line, lineOffset, i));
                }
                else if (tableRows.Any())
                {
                    tables.Add(Table(tableRows, pageIndex + 1));
                    tableRows.Clear();
                }
                if (line == null) break;
                if (line.Length > 0)
                {
                    var box = Box(i, line.Length);
                    lines.Add(new { content = line, polygon = box, spans = new[] { new { offset = lineOffset, length = line.Length } } });
                    if (line.StartsWith("[x]") || line.StartsWith("[ ]"))
                    {
                        marks.Add(new { state = line[1] == 'x' ? "selected" : "unselected", polygon = Box(i, 3), confidence = 1.0, span = new { offset = lineOffset, length = 3 } });
                    }
                }
                lineOffset += line.Length + 1;
            }
            // Words stay empty, unlike the service, which lists each word, and every page is 8.5
            // by 11 inches at angle 0.
            pages.Add(new
            {
                pageNumber = pageIndex + 1, angle = 0.0, width = 8.5, height = 11.0, unit = "inch",
                spans = new[] { new { offset, length = pageText.Length } },
                words = Array.Empty<object>(), lines, selectionMarks = marks
            });
            offset += pageText.Length + 1;
        }
        return new
        {
            status = "succeeded",
            createdDateTime = DateTimeOffset.UtcNow,
            lastUpdatedDateTime = DateTimeOffset.UtcNow,
            analyzeResult = new { apiVersion, modelId = model, stringIndexType = "utf16CodeUnit", content, pages, tables }
        };
    }

    private static object Table(List<(string Text, int Offset, int Line)> rows, int pageNumber)
    {
        var cells = rows.SelectMany((row, rowIndex) => row.Text.Split('|').Select((cell, columnIndex) => new
        {
            kind = "content", rowIndex, columnIndex, content = cell.Trim(),
            boundingRegions = new[] { new { pageNumber, polygon = Box(row.Line, row.Text.Length) } },
            spans = new[] { new { offset = row.Offset, length = row.Text.Length } }
        })).ToList();
        return new
        {
            rowCount = rows.Count,
            columnCount = cells.Max(c => c.columnIndex) + 1,
            cells,
            boundingRegions = new[] { new { pageNumber, polygon = Box(rows[0].Line, rows.Max(r => r.Text.Length)) } },
            spans = new[] { new { offset = rows[0].Offset, length = rows.Sum(r => r.Text.Length + 1) - 1 } }
        };
    }

    // A line's box: a tenth of an inch per character, a fifth of an inch per line.
    private static double[] Box(int line, int characters) =>
        [0, line * 0.2, characters * 0.1, line * 0.2, characters * 0.1, line * 0.2 + 0.2, 0, line * 0.2 + 0.2];
}
