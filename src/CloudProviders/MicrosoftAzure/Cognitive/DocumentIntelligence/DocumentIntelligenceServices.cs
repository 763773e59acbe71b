/*
 * Runs a document through Azure Document Intelligence and returns its text per page, keyed by page
 * number. The constructor builds the analysis client from a URL and a key read under configurable
 * configuration names. GetAsPageString joins each page's lines and appends the selection mark
 * states. It then appends each table as pipe-separated rows to the page where the table's first
 * region lies.
 */
using Azure;
using Azure.AI.FormRecognizer.DocumentAnalysis;
using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.DocumentIntelligence;
public class DocumentIntelligenceServices : IDocumentIntelligenceServices
{
    private readonly DocumentAnalysisClient _client;

    public DocumentIntelligenceServices(IConfiguration configuration, string serviceUrlConfiguration = "AzureDocumentIntelligenceUrl", string keyConfiguration = "AzureDocumentIntelligenceKey", DocumentAnalysisClientOptions.ServiceVersion version = DocumentAnalysisClientOptions.ServiceVersion.V2022_08_31)
    {
        var credential = new AzureKeyCredential(configuration[keyConfiguration]);
        _client = new DocumentAnalysisClient(new Uri(configuration[serviceUrlConfiguration]), credential, new DocumentAnalysisClientOptions(version));
    }

    public async Task<Dictionary<int, string>> GetAsPageString(Stream file, string model = "prebuilt-layout")
    {
        var resultForReturn = new Dictionary<int, string>();
        // WaitUntil.Completed makes this await last until analysis finishes, so the wait on the
        // next line gets a finished result.
        var operation = await _client.AnalyzeDocumentAsync(Azure.WaitUntil.Completed, model, file);

        AnalyzeResult result = operation.WaitForCompletionAsync().Result.Value;

        foreach (DocumentPage page in result.Pages)
        {
            var completePage = string.Join("\n", page.Lines.Select(x => x.Content));
            resultForReturn[page.PageNumber] = completePage;

            if (page.SelectionMarks.Any())
            {
                foreach (var selectionMark in page.SelectionMarks)
                {
                    // The printed value is true when the mark is selected.
                    resultForReturn[page.PageNumber] += $"\n(Selection Mark): {selectionMark.State == DocumentSelectionMarkState.Selected}";
                }
            }

            // The trailing newline keeps the page text apart from any table text appended later.
            resultForReturn[page.PageNumber] += "\n";
        }

        foreach (var table in result.Tables)
        {
            // A table that spans pages is written only under the page of its first bounding
            // region.
            var pageNumber = table.BoundingRegions.First().PageNumber;
            resultForReturn[pageNumber] += ConvertDocumentTableToString(table);
        }

        return resultForReturn;
    }

    static string ConvertDocumentTableToString(DocumentTable formTable)
    {
        List<string> lines = ["\n--------", "Table (Separator:|):"];
        // Rows are built by grouping cells on RowIndex, joining each row's cells in the order they
        // are listed; a cell spanning several columns appears once, so such rows have fewer
        // separators.
        foreach (var rowGroup in formTable.Cells.GroupBy(cell => cell.RowIndex))
        {
            lines.Add(string.Join("|", rowGroup.Select(cell => cell.Content)));
        }

        lines.Add("End Table\n--------");
        return string.Join("\n", lines);
    }
}
