/*
 * Declares calls over Azure.AI.OpenAI types: streamed completions, streamed chat, embeddings, and
 * GetChatCompletion, which returns a single string and takes its temperature as an int (default
 * 0), with maxTokens defaulting to 256.
 */
using Azure;
using Azure.AI.OpenAI;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.GPT;

public interface IOpenAiGPTService
{
    Task<StreamingResponse<Completions>> StreamCompletions(CompletionRequest request, CancellationToken cancellationToken = default);
    Task<StreamingResponse<StreamingChatCompletionsUpdate>> StreamChatCompletions(ChatCompletionRequest request, CancellationToken cancellationToken = default);
    Task<Response<Embeddings>> GetEmbeddingsAsync(EmbeddingRequest request, CancellationToken cancellationToken = default);
    Task<string> GetChatCompletion(string model, IEnumerable<ChatRequestMessage> messages, int maxTokens = 256, int temperature = 0);
}
