/*
 * Wraps an Azure OpenAI client for text completions, chat completions and embeddings. The endpoint
 * and key are read from configuration once, in the constructor, and every call uses that one
 * client. The streaming and embedding methods copy the caller's request object into the SDK's
 * option type and return the SDK response unchanged. GetChatCompletion instead waits for the whole
 * answer and joins it into a single string.
 */
using Azure;
using Azure.AI.OpenAI;
using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.GPT;

public class OpenAiGPTService : IOpenAiGPTService
{
    private readonly OpenAIClient _client;

    public OpenAiGPTService(IConfiguration configuration, string serviceUrlConfiguration = "AzureOpenAiUrl", string keyConfiguration = "AzureOpenAiKey")
    {
        // The configuration key names default to AzureOpenAiUrl and AzureOpenAiKey but can be
        // changed per instance. The URL value must parse as an absolute Uri, or construction
        // fails.
        _client = new OpenAIClient(new Uri(configuration[serviceUrlConfiguration]), new AzureKeyCredential(configuration[keyConfiguration]));
    }

    //https://learn.microsoft.com/en-us/dotnet/api/overview/azure/azureaiopenai-readme
    public async Task<StreamingResponse<Completions>> StreamCompletions(CompletionRequest request, CancellationToken cancellationToken = default)
    {
        // Model becomes the deployment name. The numeric settings keep CompletionRequest's field
        // defaults unless the caller set them.
        var completionsOptions = new CompletionsOptions()
        {
            Prompts = request.Prompts,
            StopSequences = request.StopSequences,
            Temperature = request.Temperature,
            MaxTokens = request.MaxTokens,
            NucleusSamplingFactor = request.NucleusSamplingFactor,
            FrequencyPenalty = request.FrequencyPenalty,
            PresencePenalty = request.PresencePenalty,
            DeploymentName = request.Model,
            ChoicesPerPrompt = request.ChoicesPerPrompt
        };
        return await _client.GetCompletionsStreamingAsync(completionsOptions, cancellationToken);
    }
    
    public async Task<StreamingResponse<StreamingChatCompletionsUpdate>> StreamChatCompletions(ChatCompletionRequest request, CancellationToken cancellationToken = default)
    {
        // The model is passed both to the constructor and to DeploymentName. From request.Options,
        // only the messages and the settings listed here are carried over.
        var chatCompletionsOptions = new ChatCompletionsOptions(request.Model, request.Options.Messages)
        {
            Temperature = request.Options.Temperature,
            MaxTokens = request.Options.MaxTokens,
            NucleusSamplingFactor = request.Options.NucleusSamplingFactor,
            FrequencyPenalty = request.Options.FrequencyPenalty,
            PresencePenalty = request.Options.PresencePenalty,
            DeploymentName = request.Model,
            ChoiceCount = request.Options.ChoiceCount
        };
        return await _client.GetChatCompletionsStreamingAsync(chatCompletionsOptions, cancellationToken);
    }
    
    public async Task<Response<Embeddings>> GetEmbeddingsAsync(EmbeddingRequest request, CancellationToken cancellationToken = default)
    {
        return await _client.GetEmbeddingsAsync(request.Options, cancellationToken);
    }

    public async Task<string> GetChatCompletion(string model, IEnumerable<ChatRequestMessage> messages, int maxTokens = 256, int temperature = 0)
    {
        var response = await _client.GetChatCompletionsAsync(new ChatCompletionsOptions(model, messages)
        {
            MaxTokens = maxTokens,
            Temperature = temperature
        });
        // A null response, value or choice list, or a list with zero choices, raises an exception
        // instead of returning an empty string.
        if (response?.Value?.Choices == null || !response.Value.Choices.Any())
        {
            throw new Exception("Empty response from OpenAI");
        }

        // Choice contents are joined in order with no separator, so choices "Hi" and " there" give
        // "Hi there".
        return response.Value.Choices.Aggregate("", (current, choice) => current + choice.Message.Content);
    }
}

public class EmbeddingRequest
{
    public EmbeddingsOptions Options { get; set; }
}

public class CompletionRequest
{
    public string Model { get; set; }
    public List<string> Prompts { get; set; }
    public List<string> StopSequences { get; set; }
    public int? ChoicesPerPrompt { get; set; }
    public float Temperature = 0.9f;
    public int MaxTokens = 256;
    public float NucleusSamplingFactor = 1.0f;
    public float FrequencyPenalty = 0.0f;
    public float PresencePenalty = 0.0f;
}

public class ChatCompletionRequest
{
    public string Model { get; set; }
    public ChatCompletionsOptions Options { get; set; }
}
