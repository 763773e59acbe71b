using System.Buffers.Binary;
using System.Text;
using System.Text.Json.Nodes;
using Azure;
using Azure.AI.OpenAI;
using Azure.Search.Documents.Indexes;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.DocumentIntelligence;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.DALLE;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.DALLE.Dtos;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.GPT;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.Whisper;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.PiiEntityRecognition;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search;
using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.Tests;

/// <summary>
/// Search documents: id and Collection come from SearchBase, and the index built from this type is
/// expected to key on id.
/// </summary>
public class Book : SearchBase
{
    public string Title { get; set; }
    public int Pages { get; set; }
    public bool Available { get; set; }
    public double Price { get; set; }
}

public class CognitiveTests
{
    private static readonly IConfiguration Configuration = StandIns.Configuration;

    [Fact]
    public async Task Gpt_ChatStreamsAndEmbeddings()
    {
        IOpenAiGPTService gpt = new OpenAiGPTService(Configuration);
        Assert.Equal("You said: Hello there", await gpt.GetChatCompletion("gpt", [new ChatRequestSystemMessage("Be brief."), new ChatRequestUserMessage("Hello there")]));

        var chat = new ChatCompletionRequest { Model = "gpt", Options = new ChatCompletionsOptions("gpt", [new ChatRequestUserMessage("Tell me a story")]) };
        var reply = "";
        await foreach (var update in await gpt.StreamChatCompletions(chat)) reply += update.ContentUpdate;
        Assert.Equal("You said: Tell me a story", reply);

        // Traced: "one two. three" becomes "Completing: one two. three", and the stop "." cuts it
        // to "Completing: one two". Two choices per prompt then give indexes 0 and 1 with that
        // same text.
        var completion = new CompletionRequest { Model = "davinci", Prompts = ["one two. three"], StopSequences = ["."], ChoicesPerPrompt = 2 };
        var texts = new Dictionary<int, string>();
        await foreach (var part in await gpt.StreamCompletions(completion))
        {
            foreach (var choice in part.Choices) texts[choice.Index] = texts.GetValueOrDefault(choice.Index) + choice.Text;
        }
        Assert.Equal(new[] { "Completing: one two", "Completing: one two" }, texts.Values);

        var embeddings = (await gpt.GetEmbeddingsAsync(new EmbeddingRequest { Options = new EmbeddingsOptions("ada", ["cat", "dog", "cat"]) })).Value.Data;
        Assert.Equal(3, embeddings.Count);
        Assert.Equal(embeddings[0].Embedding.ToArray(), embeddings[2].Embedding.ToArray());
        Assert.NotEqual(embeddings[0].Embedding.ToArray(), embeddings[1].Embedding.ToArray());
    }

    [Fact]
    public async Task Dalle_CreatesImagesAsBase64AndUrl()
    {
        IOpenAiDalleServices dalle = new OpenAiDalleServices(Configuration);
        var asBase64 = JsonNode.Parse(await dalle.CreateImage("a cat", DalleResultSize.Size256, DalleResultFormat.Base64File, 2))["data"].AsArray();
        Assert.Equal(2, asBase64.Count);
        Assert.Equal((256, 256), Size(Convert.FromBase64String((string)asBase64[0]["b64_json"])));

        var url = (string)JsonNode.Parse(await dalle.CreateImage("a dog", DalleResultSize.Size515, DalleResultFormat.Url, 1))["data"][0]["url"];
        using var http = new HttpClient();
        Assert.Equal((512, 512), Size(await http.GetByteArrayAsync(url)));

        var wrongToken = new OpenAiDalleServices(StandIns.With("OpenAI:Dalle:Token", "wrong"));
        Assert.Contains("Unauthorized", (await Assert.ThrowsAsync<Exception>(() => wrongToken.CreateImage("x", DalleResultSize.Size1024, DalleResultFormat.Url, 1))).Message);
    }

    /// <summary>
    /// Bytes 1 to 3 of a PNG signature spell PNG, and the IHDR chunk holds width and height as
    /// big-endian 32-bit values at offsets 16 and 20.
    /// </summary>
    private static (int, int) Size(byte[] png)
    {
        Assert.Equal("PNG", Encoding.ASCII.GetString(png, 1, 3));
        return (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
    }

    [Fact]
    public async Task Whisper_TranscribesAWav()
    {
        var wav = new MemoryStream();
        var writer = new BinaryWriter(wav);
        // This writes a 44-byte PCM header: one 16-bit channel at 16000 Hz gives a byte rate of
        // 32000 and a block align of 2, followed by a data chunk of 48000 zero bytes.
        writer.Write("RIFF"u8); writer.Write(36 + 48000); writer.Write("WAVEfmt "u8); writer.Write(16);
        writer.Write((short)1); writer.Write((short)1); writer.Write(16000); writer.Write(32000); writer.Write((short)2); writer.Write((short)16);
        writer.Write("data"u8); writer.Write(48000); writer.Write(new byte[48000]);

        IOpenAiWhisperServices whisper = new OpenAiWhisperServices(Configuration);
        Assert.Equal("audio.wav: 1.5 seconds of WAV audio for whisper-1", (string)JsonNode.Parse(await whisper.TranscribeAudioAsync(wav.ToArray()))["text"]);
        // Unlike DALL-E, the Whisper service answers a wrong token with an empty string instead of
        // an exception.
        Assert.Equal("", await new OpenAiWhisperServices(StandIns.With("OpenAI:Whisper:Token", "wrong")).TranscribeAudioAsync(wav.ToArray()));
    }

    [Fact]
    public async Task Pii_FindsFiltersAndMasks()
    {
        IPiiEntityRecognitionServices pii = new PiiEntityRecognitionServices(Configuration);
        const string text = "Mail ana@example.com or call 555-123-4567; again ana@example.com.";

        var found = await pii.CheckPersonalInformation(text, []);
        // The address appears twice and the phone number once, yet only one Email and one
        // PhoneNumber entity are expected. All three spans are still masked in RedactedText.
        Assert.Equal(new[] { "Email", "PhoneNumber" }, found.Entities.Select(e => e.Category));
        Assert.Equal((5, 15, "ana@example.com"), (found.Entities[0].Offset, found.Entities[0].Length, found.Entities[0].Text));
        Assert.Equal("Mail *************** or call ************; again ***************.", found.RedactedText);
        Assert.Equal("PhoneNumber", Assert.Single((await pii.CheckPersonalInformation(text, ["Email"])).Entities).Category);
        Assert.Equal("Email", Assert.Single((await pii.CheckPersonalInformation(text, [], limitConfidenceScore: 0.7)).Entities).Category);
    }

    [Fact]
    public async Task DocumentIntelligence_WritesPagesMarksAndTables()
    {
        IDocumentIntelligenceServices documents = new DocumentIntelligenceServices(Configuration);
        const string document = "Invoice 42\n[x] Paid\n[ ] Shipped\fPage two\nItem|Price\nBook|12\nEnd";

        // The test expects \f to split pages numbered from 1, and [x] and [ ] lines to come back
        // as selection marks True and False after the page text. Lines holding | are expected to
        // be repeated as a table block after the page.
        var pages = await documents.GetAsPageString(new MemoryStream(Encoding.UTF8.GetBytes(document)));

        Assert.Equal("Invoice 42\n[x] Paid\n[ ] Shipped\n(Selection Mark): True\n(Selection Mark): False\n", pages[1]);
        Assert.Equal("Page two\nItem|Price\nBook|12\nEnd\n\n--------\nTable (Separator:|):\nItem|Price\nBook|12\nEnd Table\n--------", pages[2]);
    }

    [Fact]
    public async Task Search_IndexesFindsAndDeletesDocuments()
    {
        var configuration = StandIns.With("Search:IndexName", StandIns.Unique("books"));
        ISearchService<Book> search = new SearchService<Book>(configuration);
        Assert.True(await search.CreateIndexIfNotExists());
        Assert.False(await search.CreateIndexIfNotExists());
        await search.AddSuggester("titles", ["Title"]);
        var index = new SearchIndexClient(new Uri(configuration["Search:Url"]), new AzureKeyCredential(configuration["Search:ApiKey"])).GetIndex(configuration["Search:IndexName"]).Value;
        Assert.Equal(("id", "titles"), (index.Fields.Single(f => f.IsKey == true).Name, index.Suggesters.Single().Name));

        var dune = new Book { id = "1", Title = "Dune", Collection = "novels", Pages = 412 };
        var upload = await search.MergeOrUploadDocument([dune, new Book { id = "2", Title = "Emma", Collection = "novels" }]);
        Assert.All(Assert.Single(upload).Value.Results, result => Assert.True(result.Succeeded));
        Assert.Equal(412, Assert.Single(await search.SearchAsync("DUNE")).Document.Pages);
        Assert.Equal(2, (await search.SearchAsync("*")).Count());

        await search.DeleteDocument([dune]);
        await search.DeleteDocument("id", ["2"]);
        // Both books had "novels" in Collection, so an empty result shows that both deletes took
        // effect: by document, and by key name with values.
        Assert.Empty(await search.SearchAsync("novels"));
        await search.DeleteIndex();
        Assert.True(await search.CreateIndexIfNotExists());
    }
}
