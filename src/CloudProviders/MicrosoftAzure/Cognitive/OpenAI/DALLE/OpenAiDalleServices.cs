/*
 * Requests DALL-E image generation over HTTP, using a bearer token and an endpoint URL read from
 * configuration. CreateImage turns the size and format enums into the API's strings, posts a JSON
 * body and returns the raw JSON reply unparsed. A non-success status throws with the status code
 * and reason.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text;
using static System.Net.Mime.MediaTypeNames;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.DALLE.Dtos;
using System.Dynamic;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.DALLE;
public class OpenAiDalleServices : IOpenAiDalleServices
{
    private readonly HttpClient _httpClient;
    private readonly IConfiguration _configuration;

    public OpenAiDalleServices(IConfiguration configuration)
    {
        // The token is read once here, so a changed OpenAI:Dalle:Token value only reaches new
        // service instances, while the URL is read again on every call.
        _httpClient = new HttpClient
        {
            DefaultRequestHeaders =
             {
                    Authorization = new AuthenticationHeaderValue("Bearer", configuration["OpenAI:Dalle:Token"])
                }

        };
        _configuration = configuration;
    }

    public async Task<string> CreateImage(string prompt, DalleResultSize size, DalleResultFormat resultFormat, int numberOfImages)
    {
        // Size515 maps to 512x512, and any value other than Size256 or Size515 falls back to
        // 1024x1024.
        var sizeString = size == DalleResultSize.Size256 ? "256x256" :
            size == DalleResultSize.Size515 ? "512x512" : "1024x1024";

        // Base64File asks for b64_json, which returns the image data inside the reply; any other
        // format gets url.
        var format = resultFormat == DalleResultFormat.Base64File ? "b64_json" : "url";

        dynamic form = new ExpandoObject();
        form.prompt = prompt;
        form.n = numberOfImages;
        form.size = sizeString;
        form.response_format = format;

        var data = new StringContent(JsonConvert.SerializeObject(form), Encoding.UTF8, "application/json");

        var response = await _httpClient.PostAsync(_configuration["OpenAI:Dalle:Url"], data);

        if (response.IsSuccessStatusCode)
        {
            var responseString = await response.Content.ReadAsStringAsync();
            return responseString;
        }
        else
        {
            throw new Exception($"Error: {response.StatusCode} - {response.ReasonPhrase}");
        }
    }
}
