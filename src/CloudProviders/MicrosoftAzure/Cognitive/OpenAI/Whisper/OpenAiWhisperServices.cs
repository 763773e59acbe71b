/*
 * Sends audio to a Whisper transcription endpoint as a multipart upload, using a URL and bearer
 * token read from configuration.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.Whisper;

public class OpenAiWhisperServices : IOpenAiWhisperServices
{
    private readonly HttpClient _httpClient;
    private readonly IConfiguration _configuration;

    public OpenAiWhisperServices(IConfiguration configuration)
    {
        _configuration = configuration;
        _httpClient = new HttpClient();
        // The token is read only once, here, so a changed configuration value takes effect only on
        // a new instance.
        _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _configuration["OpenAI:Whisper:Token"]);
    }

    public async Task<string> TranscribeAudioAsync(byte[] audioData, string model = "whisper-1")
    {
        using MultipartFormDataContent content = new()
        {
            { new ByteArrayContent(audioData), "file", "audio.wav" },
            { new StringContent(model), "model" },
        };
        // On success the raw response body is returned as text. On any failure status the reason
        // is written to the console and an empty string is returned.
        HttpResponseMessage response = await _httpClient.PostAsync(_configuration["OpenAI:Whisper:Url"], content);
        if (response.IsSuccessStatusCode)
        {
            return await response.Content.ReadAsStringAsync();
        }
        else
        {
            Console.WriteLine("Error transcribing audio: " + response.ReasonPhrase);
            return string.Empty;
        }
    }
}
