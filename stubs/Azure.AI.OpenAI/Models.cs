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

    public class ChatRequestAssistantMessage : ChatRequestMessage
    {
        public ChatRequestAssistantMessage(string content) : base("assistant", content) { }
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
        public string Role { get; init; }
        public string Content { get; init; }
    }

    public class ChatChoice
    {
        public int Index { get; init; }
        public ChatResponseMessage Message { get; init; }
        public string FinishReason { get; init; }
    }

    public class ChatCompletions
    {
        internal ChatCompletions(JsonNode json)
        {
            Id = (string)json["id"];
            Choices = json["choices"]!.AsArray().Select(c => new ChatChoice
            {
                Index = (int)c!["index"]!,
                FinishReason = (string)c["finish_reason"],
                Message = new ChatResponseMessage { Role = (string)c["message"]!["role"], Content = (string)c["message"]!["content"] }
            }).ToList();
        }

        public string Id { get; }
        public IReadOnlyList<ChatChoice> Choices { get; }
    }

    public class StreamingChatCompletionsUpdate
    {
        internal StreamingChatCompletionsUpdate(JsonNode choice)
        {
            ChoiceIndex = (int?)choice["index"];
            ContentUpdate = (string)choice["delta"]?["content"];
            FinishReason = (string)choice["finish_reason"];
        }

        public int? ChoiceIndex { get; }
        public string ContentUpdate { get; }
        public string FinishReason { get; }
    }

    public class Choice
    {
        public int Index { get; init; }
        public string Text { get; init; }
        public string FinishReason { get; init; }
    }

    public class Completions
    {
        internal Completions(JsonNode json)
        {
            Id = (string)json["id"];
            Choices = json["choices"]!.AsArray().Select(c => new Choice
            {
                Index = (int)c!["index"]!,
                Text = (string)c["text"],
                FinishReason = (string)c["finish_reason"]
            }).ToList();
        }

        public string Id { get; }
        public IReadOnlyList<Choice> Choices { get; }
    }

    public class EmbeddingItem
    {
        public int Index { get; init; }
        public ReadOnlyMemory<float> Embedding { get; init; }
    }

    public class Embeddings
    {
        internal Embeddings(JsonNode json)
        {
            Data = json["data"]!.AsArray().Select(d => new EmbeddingItem
            {
                Index = (int)d!["index"]!,
                Embedding = d["embedding"]!.AsArray().Select(v => (float)v!).ToArray()
            }).ToList();
        }

        public IReadOnlyList<EmbeddingItem> Data { get; }
    }
}
