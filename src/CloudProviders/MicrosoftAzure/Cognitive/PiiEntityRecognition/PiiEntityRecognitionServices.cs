/*
 * Asks the Azure language service to find personal information in one text and returns the
 * redacted text with a filtered entity list. The request holds a single document with id 1, and
 * the first document in the response is mapped onto PiiEntityRecognitionResults.
 */
using System.Text;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.PiiEntityRecognition;

public class PiiEntityRecognitionServices : IPiiEntityRecognitionServices
{
    private readonly HttpClient _client;
    private readonly IConfiguration _configuration;
     
    public PiiEntityRecognitionServices(IConfiguration configuration)
    {
        _client = new HttpClient();
        _configuration = configuration;
    }
     
    public async Task<PiiEntityRecognitionResults?> CheckPersonalInformation(string text, List<string> skipEntityCategories, string language = "en", double limitConfidenceScore = 0.5)
    {
        var url = _configuration["AzurePiiEntityRecognitionUrl"];
        var apiKey = _configuration["AzurePiiEntityRecognitionKey"];
        var request = new
        {
            kind = "PiiEntityRecognition",
            parameters = new
            {
                modelVersion = "latest"
            },
            analysisInput = new
            {
                documents = new[]
                {
                    new
                    {
                        id = "1",
                        language = language,
                        text = text
                    }
                }
            }
        };
        // The client is shared across calls, so the old key header is removed before it is added
        // again. Without the removal, a second call would carry the header twice.
        _client.DefaultRequestHeaders.Remove("Ocp-Apim-Subscription-Key");
        _client.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", apiKey);
        var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
        var response = await _client.PostAsync(url, content);
        var json = await response.Content.ReadAsStringAsync();
        var results = JObject.Parse(json)["results"];
        // If the body has no results or no documents, the method returns null.
        var piiEntityRecognitionResults = results?["documents"]?.FirstOrDefault()?.ToObject<PiiEntityRecognitionResults>();
        if (piiEntityRecognitionResults?.Entities != null)
        {
            // Entities in a skipped category, or with a score below limitConfidenceScore, are
            // dropped. With the default 0.5, a score of 0.49 is removed and 0.5 is kept.
            // Duplicates with the same category and text then keep only their first occurrence.
            piiEntityRecognitionResults.Entities = piiEntityRecognitionResults.Entities
                .Where((entity) => !skipEntityCategories.Contains(entity.Category) && entity.ConfidenceScore >= limitConfidenceScore)
                // keep one entry per Category and Text
                .GroupBy((entity) => new { entity.Category, entity.Text })
                .Select((group) => group.First())
                .ToList()
                ;
        }
        return piiEntityRecognitionResults;
    }
}
