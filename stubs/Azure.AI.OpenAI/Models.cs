// Part of the replacement for the Azure.AI.OpenAI 1.0.0-beta client API (see OpenAIClient.cs): the
// options and answers that OpenAiGPTService and its callers use.
using System.Text.Json.Nodes;

namespace Azure.AI.OpenAI
{
    public abstract class ChatRequestMessage
    {
        protected ChatRequestMessage(string role, string content)
        {
            Role = role;
            Content = content;
        }

        /// <summary>
        /// Role is a plain string here, whereas the library types it as ChatRole.
        /// </summary>
        public string Role { get; }
        public string Content { get; }
    }

    public class ChatRequestSystemMessage : ChatRequestMessage
    {
        public ChatRequestSystemMessage(string content) : base("system", content) { }
    }

    public class ChatRequestUserMessage : ChatRequestMessage
    {
        public ChatRequestUserMessage(string content) : base("user", content) { }
    }

    public class ChatCompletionsOptions
    {
        public ChatCompletionsOptions() { }

        public ChatCompletionsOptions(string deploymentName, IEnumerable<ChatRequestMessage> messages)
        {
            DeploymentName = deploymentName;
            Messages = messages.ToList();
        }

        public string DeploymentName { get; set; }
        public IList<ChatRequestMessage> Messages { get; } = new List<ChatRequestMessage>();
        public float? Temperature { get; set; }
        public int? MaxTokens { get; set; }
        public float? NucleusSamplingFactor { get; set; }
        public float? FrequencyPenalty { get; set; }
        public float? PresencePenalty { get; set; }
        public int? ChoiceCount { get; set; }

        internal JsonObject ToJson(bool stream)
        {
            var json = Sampling.ToJson(stream, MaxTokens, Temperature, NucleusSamplingFactor, FrequencyPenalty, PresencePenalty, ChoiceCount);
            json["messages"] = new JsonArray(Messages.Select(m => (JsonNode)new JsonObject { ["role"] = m.Role, ["content"] = m.Content }).ToArray());
            return json;
        }
    }

    public class CompletionsOptions
    {
        public string DeploymentName { get; set; }
        public IList<string> Prompts { get; set; } = new List<string>();
        public IList<string> StopSequences { get; set; } = new List<string>();
        public float? Temperature { get; set; }
        public int? MaxTokens { get; set; }
        public float? NucleusSamplingFactor { get; set; }
        public float? FrequencyPenalty { get; set; }
        public float? PresencePenalty { get; set; }
        public int? ChoicesPerPrompt { get; set; }

        internal JsonObject ToJson(bool stream)
        {
            var json = Sampling.ToJson(stream, MaxTokens, Temperature, NucleusSamplingFactor, FrequencyPenalty, PresencePenalty, ChoicesPerPrompt);
            json["prompt"] = new JsonArray((Prompts ?? []).Select(p => (JsonNode)p).ToArray());
            if (StopSequences?.Any() == true)
            {
                json["stop"] = new JsonArray(StopSequences.Select(s => (JsonNode)s).ToArray());
            }
            return json;
        }
    }

    internal static class Sampling
    {
        internal static JsonObject ToJson(bool stream, int? maxTokens, float? temperature, float? topP, float? frequencyPenalty, float? presencePenalty, int? n)
        {
            var json = new JsonObject { ["stream"] = stream };
            if (maxTokens.HasValue) json["max_tokens"] = maxTokens;
            if (temperature.HasValue) json["temperature"] = temperature;
            if (topP.HasValue) json["top_p"] = topP;
            if (frequencyPenalty.HasValue) json["frequency_penalty"] = frequencyPenalty;
            if (presencePenalty.HasValue) json["presence_penalty"] = presencePenalty;
            if (n.HasValue) json["n"] = n;
            return json;
        }
    }

    public class EmbeddingsOptions
    {
        public EmbeddingsOptions(string deploymentName, IEnumerable<string> input)
        {
            DeploymentName = deploymentName;
            Input = input.ToList();
        }

        public string DeploymentName { get; set; }
        public IList<string> Input { get; }
    }

    public class ChatResponseMessage
    {
        public string Content { get; init; }
    }

    public class ChatChoice
    {
        public ChatResponseMessage Message { get; init; }
    }

    public class ChatCompletions
    {
        internal ChatCompletions(JsonNode json)
        {
            // Each choice keeps only its message text; the library's ChatChoice also carries Index
            // and FinishReason, and its ChatCompletions carries Id and Usage, none of which are
            // kept here.
            Choices = json["choices"]!.AsArray().Select(c => new ChatChoice
            {
                Message = new ChatResponseMessage { Content = (string)c!["message"]!["content"] }
            }).ToList();
        }

        public IReadOnlyList<ChatChoice> Choices { get; }
    }

    public class StreamingChatCompletionsUpdate
    {
        internal StreamingChatCompletionsUpdate(JsonNode choice)
        {
            ContentUpdate = (string)choice["delta"]?["content"];
        }

        public string ContentUpdate { get; }
    }

    public class Choice
    {
        public int Index { get; init; }
        public string Text { get; init; }
    }

    public class Completions
    {
        internal Completions(JsonNode json)
        {
            // Only index and text are read; the library's Choice also has FinishReason, and its
            // Completions has Id and Usage.
            Choices = json["choices"]!.AsArray().Select(c => new Choice
            {
                Index = (int)c!["index"]!,
                Text = (string)c["text"]
            }).ToList();
        }

        public IReadOnlyList<Choice> Choices { get; }
    }

    public class EmbeddingItem
    {
        public ReadOnlyMemory<float> Embedding { get; init; }
    }

    public class Embeddings
    {
        internal Embeddings(JsonNode json)
        {
            // Only the vectors are read; the library's EmbeddingItem also has Index, and its
            // Embeddings has Usage.
            Data = json["data"]!.AsArray().Select(d => new EmbeddingItem
            {
                Embedding = d!["embedding"]!.AsArray().Select(v => (float)v!).ToArray()
            }).ToList();
        }

        public IReadOnlyList<EmbeddingItem> Data { get; }
    }
}
