// Replacement for the Azure.AI.OpenAI 1.0.0-beta client API that OpenAiGPTService is written against.
// NuGet serves no version with that API (only 1.0.0-beta.6, 2.1.0 and 2.9.0-beta.1, all different), so
// this is own code holding only the members the library and its callers use. It makes the real REST
// calls (chat/completions, completions, embeddings, streamed as server-sent events) through Azure.Core.
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Azure.Core;
using Azure.Core.Pipeline;

namespace Azure.AI.OpenAI
{
    internal class OpenAIClientOptions : ClientOptions
    {
    }

    public class OpenAIClient
    {
        /// <summary>
        /// The API version is fixed here, whereas the library takes it from the ServiceVersion of
        /// OpenAIClientOptions.
        /// </summary>
        private const string ApiVersion = "2024-02-01";
        private readonly Uri _endpoint;
        private readonly HttpPipeline _pipeline;

        /// <summary>
        /// Only endpoint-and-key construction exists here; the library also accepts a
        /// TokenCredential or a non-Azure OpenAI key.
        /// </summary>
        public OpenAIClient(Uri endpoint, AzureKeyCredential keyCredential)
        {
            _endpoint = endpoint;
            _pipeline = HttpPipelineBuilder.Build(new OpenAIClientOptions(), new ApiKeyPolicy(keyCredential));
        }

        public async Task<Response<ChatCompletions>> GetChatCompletionsAsync(ChatCompletionsOptions options, CancellationToken cancellationToken = default)
        {
            var (json, response) = await PostAsync(options.DeploymentName, "chat/completions", options.ToJson(false), cancellationToken);
            return Response.FromValue(new ChatCompletions(json), response);
        }

        public async Task<StreamingResponse<StreamingChatCompletionsUpdate>> GetChatCompletionsStreamingAsync(ChatCompletionsOptions options, CancellationToken cancellationToken = default)
        {
            var response = await SendAsync(options.DeploymentName, "chat/completions", options.ToJson(true), false, cancellationToken);
            return new StreamingResponse<StreamingChatCompletionsUpdate>(response, json => json["choices"]!.AsArray().Select(c => new StreamingChatCompletionsUpdate(c!)));
        }

        public async Task<StreamingResponse<Completions>> GetCompletionsStreamingAsync(CompletionsOptions options, CancellationToken cancellationToken = default)
        {
            var response = await SendAsync(options.DeploymentName, "completions", options.ToJson(true), false, cancellationToken);
            return new StreamingResponse<Completions>(response, json => [new Completions(json)]);
        }

        public async Task<Response<Embeddings>> GetEmbeddingsAsync(EmbeddingsOptions options, CancellationToken cancellationToken = default)
        {
            var body = new JsonObject { ["input"] = new JsonArray(options.Input.Select(i => (JsonNode)i).ToArray()) };
            var (json, response) = await PostAsync(options.DeploymentName, "embeddings", body, cancellationToken);
            return Response.FromValue(new Embeddings(json), response);
        }

        private async Task<(JsonNode, Response)> PostAsync(string deployment, string operation, JsonObject body, CancellationToken cancellationToken)
        {
            var response = await SendAsync(deployment, operation, body, true, cancellationToken);
            return (JsonNode.Parse(response.Content.ToString())!, response);
        }

        private async Task<Response> SendAsync(string deployment, string operation, JsonObject body, bool buffer, CancellationToken cancellationToken)
        {
            var message = _pipeline.CreateMessage();
            message.BufferResponse = buffer;
            message.Request.Method = RequestMethod.Post;
            message.Request.Uri.Reset(new Uri(_endpoint, $"openai/deployments/{Uri.EscapeDataString(deployment)}/{operation}?api-version={ApiVersion}"));
            message.Request.Headers.Add("Content-Type", "application/json");
            message.Request.Content = RequestContent.Create(BinaryData.FromString(body.ToJsonString()));
            await _pipeline.SendAsync(message, cancellationToken);
            if (message.Response.IsError)
            {
                throw new RequestFailedException(message.Response);
            }
            return message.Response;
        }
    }

    internal class ApiKeyPolicy : HttpPipelineSynchronousPolicy
    {
        private readonly AzureKeyCredential _credential;

        public ApiKeyPolicy(AzureKeyCredential credential) => _credential = credential;

        public override void OnSendingRequest(HttpMessage message) => message.Request.Headers.SetValue("api-key", _credential.Key);
    }

    /// <summary>
    /// The server-sent events of a streamed answer, read as they arrive until "data: [DONE]".
    /// </summary>
    public class StreamingResponse<T> : IAsyncEnumerable<T>, IDisposable
    {
        private readonly Response _response;
        private readonly Func<JsonNode, IEnumerable<T>> _read;

        internal StreamingResponse(Response response, Func<JsonNode, IEnumerable<T>> read)
        {
            _response = response;
            _read = read;
        }

        public async IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default)
        {
            using var reader = new StreamReader(_response.ContentStream!);
            string line;
            while ((line = await reader.ReadLineAsync(cancellationToken)) != null)
            {
                if (!line.StartsWith("data:")) continue;
                var data = line.Substring(5).Trim();
                if (data == "[DONE]") yield break;
                foreach (var item in _read(JsonNode.Parse(data)!))
                {
                    yield return item;
                }
            }
        }

        public void Dispose() => _response.Dispose();
    }
}
