/*
 * Runs the blob, queue, table, app configuration and IOC helpers against the storage in
 * StandIns.Configuration, reading each write back. Containers, queues and tables get unique names,
 * so tests don't share data and reruns start empty. Row is the entity used by every table test.
 */
using System.Text;
using Azure;
using Azure.Data.Tables;
using Azure.Storage.Blobs;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.AppConfiguration;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Tables;
using LORVELOR.Guru.Framework.Base.Extensions;
using LORVELOR.Guru.Framework.Base.MelreLix.Genyus.Logger;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace LORVELOR.Guru.Framework.Base.Tests;

/// <summary>
/// ITableEntity supplies the keys, timestamp and ETag the table client needs; Name and Count are
/// the fields the merge and replace checks watch.
/// </summary>
public class Row : ITableEntity
{
    public string PartitionKey { get; set; }
    public string RowKey { get; set; }
    public DateTimeOffset? Timestamp { get; set; }
    public ETag ETag { get; set; }
    public string Name { get; set; }
    public int Count { get; set; }
}

public class StorageTests
{
    private static readonly IConfiguration Configuration = StandIns.Configuration;

    [Fact]
    public async Task Blobs_UploadReadListAndDelete()
    {
        var blobs = new BlobService(Configuration);
        var container = StandIns.Unique("blobs");
        new BlobServiceClient(Configuration["Storage:Default"]).CreateBlobContainer(container);

        // The byte overload takes metadata and reports true; the stream overload is used for the
        // other two blobs.
        Assert.True(await blobs.Upload(container, "docs/a.txt", Encoding.UTF8.GetBytes("hello"), new() { { "kind", "greeting" } }));
        await blobs.Upload(container, "docs/b.txt", new MemoryStream(Encoding.UTF8.GetBytes("bye")));
        await blobs.Upload(container, "other/c.txt", new MemoryStream(Encoding.UTF8.GetBytes("c")));

        Assert.Equal("hello", Encoding.UTF8.GetString(await blobs.GetBytes(container, "docs/a.txt")));
        Assert.Equal("bye", new StreamReader(await blobs.GetStream(container, "docs/b.txt")).ReadToEnd());
        var (bytes, metadata) = await blobs.GetBytesWithMetadata(container, "docs/a.txt");
        Assert.Equal(("hello", "greeting"), (Encoding.UTF8.GetString(bytes), metadata["kind"]));
        Assert.Equal("bye", await blobs.GetText(container, "docs/b.txt"));
        var url = await blobs.GetUrl(container, "docs/a.txt");
        Assert.EndsWith($"/{container}/docs/a.txt", url);
        // Listing by the "docs/" prefix returns both docs blobs in name order and leaves
        // other/c.txt out.
        Assert.Equal(new[] { "docs/a.txt", "docs/b.txt" }, blobs.GetFilesDirectory(container, "docs/").Select(b => b.Name));
        Assert.Equal(url, blobs.GetFilesDirectoryUris(container, "docs/").First().AbsoluteUri);
        // GetSize sums every blob in the container: 5 + 3 + 1 = 9 bytes.
        Assert.Equal(9, blobs.GetSize(container));

        Assert.True(blobs.Exists(container, "docs/a.txt"));
        Assert.True(blobs.Delete(container, "docs/a.txt"));
        // Delete and DeleteContainer return false when the target is already gone, rather than
        // throwing.
        Assert.False(blobs.Delete(container, "docs/a.txt"));
        Assert.False(blobs.Exists(container, "docs/a.txt"));
        Assert.True(blobs.DeleteContainer(container));
        Assert.False(blobs.DeleteContainer(container));
    }

    [Fact]
    public void Queues_SendReceiveAndDelete()
    {
        var queues = new QueueService(Configuration);
        var queue = StandIns.Unique("queue");
        queues.Send("first", queue);
        // A TimeSpan in the third position keeps a message out of Receive for the whole test, so
        // "hidden" and "both" never come back.
        queues.Send("hidden", queue, TimeSpan.FromMinutes(5));
        queues.Send("short-lived", queue, ttl: TimeSpan.FromMinutes(5));
        queues.Send("both", queue, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10));

        // Each Receive returns one message, and an empty result once only hidden messages remain.
        var first = Assert.Single(queues.Receive(queue));
        var shortLived = Assert.Single(queues.Receive(queue));
        Assert.Empty(queues.Receive(queue));
        // MessageText holds Base64 of the UTF-8 text, so it is decoded from Base64 and then as
        // UTF-8.
        Assert.Equal("first", Encoding.UTF8.GetString(Convert.FromBase64String(first.MessageText)));
        Assert.Equal("short-lived", Encoding.UTF8.GetString(Convert.FromBase64String(shortLived.MessageText)));
        // The ttl argument brings expiry within about five minutes; without it, expiry lies more
        // than a day ahead.
        Assert.True(shortLived.ExpiresOn < DateTimeOffset.UtcNow.AddMinutes(6));
        Assert.True(first.ExpiresOn > DateTimeOffset.UtcNow.AddDays(1));

        queues.Delete(queue, first);
        // Deleting the same received message a second time throws RequestFailedException.
        Assert.ThrowsAny<RequestFailedException>(() => queues.Delete(queue, first));
    }

    [Fact]
    public async Task Tables_WriteReadPageAndBatch()
    {
        ITableService<Row> table = new TableService<Row>(Configuration, StandIns.Unique("rows"));
        await table.Insert(new Row { PartitionKey = "a", RowKey = "1", Name = "one", Count = 1 });
        await Assert.ThrowsAsync<RequestFailedException>(() => table.Insert(new Row { PartitionKey = "a", RowKey = "1" }));
        await table.InsertOrReplace(new Row { PartitionKey = "a", RowKey = "2", Name = "two" });
        // Merging a row whose Name is null keeps the stored "one" and sets Count to 5; the replace
        // that follows drops Name to null.
        await table.InsertOrMerge(new Row { PartitionKey = "a", RowKey = "1", Count = 5 });
        Assert.Equal(("one", 5), await Read(table, "a", "1"));
        await table.InsertOrReplace(new Row { PartitionKey = "a", RowKey = "1", Count = 6 });
        Assert.Equal((null, 6), await Read(table, "a", "1"));
        // Update merges too: row 2 keeps "two" and gains Count 2, while a row that doesn't exist
        // throws RequestFailedException.
        await table.Update(new Row { PartitionKey = "a", RowKey = "2", Count = 2 });
        Assert.Equal(("two", 2), await Read(table, "a", "2"));
        await Assert.ThrowsAsync<RequestFailedException>(() => table.Update(new Row { PartitionKey = "a", RowKey = "9" }));

        // Azure Table transactions hold at most 100 entities, so this 150-row batch in one
        // partition succeeds only if it is split.
        table.InsertOrMergeBatch(Enumerable.Range(0, 150).Select(i => new Row { PartitionKey = "b", RowKey = $"{i:000}", Name = "batch" }));
        table.InsertOrReplaceBatch([new Row { PartitionKey = "c", RowKey = "1", Count = 3 }]);
        Assert.True(await table.Exist<Row>("c", "1"));
        // Two rows with the same keys in one batch make it fail with AggregateException.
        Assert.Throws<AggregateException>(() => table.InsertOrMergeBatch([new Row { PartitionKey = "d", RowKey = "1" }, new Row { PartitionKey = "d", RowKey = "1" }]));

        // Pages of 100 over partition b give 100 rows, then 50 with a null token; the second page
        // also selects only Name.
        var page = await table.GetRangeRows<Row>("b", 100, null, null);
        var next = await table.GetRangeRows<Row>("b", 100, page.ContinuationToken, new[] { "Name" });
        Assert.Equal((100, 50, null), (page.Values.Count, next.Values.Count, next.ContinuationToken));
        Assert.Equal(3, (await table.GetRangeRows<Row>(new List<string> { "a", "c" }, 10, null)).Values.Count);
        // With no filter every row counts: 2 in a, 150 in b and 1 in c make 153.
        Assert.Equal(153, (await table.GetRangeRows<Row>(1000, null)).Values.Count);
        // The filter matches RowKeys 000 to 009, ten rows, read as two pages of 5 through the
        // continuation token.
        var filtered = await table.GetRangeRows<Row>("Name eq 'batch' and RowKey lt '010'", 5, null);
        Assert.Equal((5, "batch"), (filtered.Values.Count, next.Values.First().Name));
        Assert.Equal(5, (await table.GetRangeRows<Row>("Name eq 'batch' and RowKey lt '010'", 5, filtered.ContinuationToken)).Values.Count);

        await table.Delete(new Row { PartitionKey = "a", RowKey = "1" });
        Assert.False(await table.Exist<Row>("a", "1"));
        Assert.Null(await table.FirstOrDefault<Row>("a", "1"));
    }

    /// <summary>
    /// The row is dereferenced, so a missing row throws NullReferenceException; absent rows are
    /// checked with FirstOrDefault directly.
    /// </summary>
    private static async Task<(string, int)> Read(ITableService<Row> table, string partitionKey, string rowKey)
    {
        var row = await table.FirstOrDefault<Row>(partitionKey, rowKey);
        return (row.Name, row.Count);
    }

    [Fact]
    public async Task AppConfiguration_ReadsLabelledKeysAndServesTheLegacyTables()
    {
        // Both static values are set before the first read of ConfigurationService.Instance.
        AzureConfiguration.ConnectionString = Configuration["AzureConfiguration:ConnectionString"];
        AzureConfiguration.Environment = Configuration["AzureConfiguration:Environment"];
        Assert.Equal("Hola", ConfigurationService.Instance["Greeting"]);
        Assert.Equal("Bye", ConfigurationService.Instance["Farewell"]);
        // A key that isn't configured reads as null.
        Assert.Null(ConfigurationService.Instance["Missing"]);

        // TableServiceLegacy takes only a table name, with no IConfiguration passed in.
        ITableService<Row> table = new TableServiceLegacy<Row>(StandIns.Unique("legacy"));
        table.InsertOrMergeBatch([new Row { PartitionKey = "x", RowKey = "1", Name = "legacy" }, new Row { PartitionKey = "x", RowKey = "2" }]);
        Assert.Equal("legacy", (await table.FirstOrDefault<Row>("x", "1")).Name);
        Assert.Equal(2, (await table.GetRangeRows<Row>(new List<string> { "x", "y" }, 10, null)).Values.Count);
    }

    [Fact]
    public async Task AutoDetectIOC_ResolvesTheFrameworkAndGenericServices()
    {
        var services = new ServiceCollection();
        services.AddSingleton(Configuration);
        services.AddSingleton(new LogOptions());
        // IConfiguration and LogOptions are registered first because the services AutoDetectIOC
        // registers take them, as Logger does.
        services.AutoDetectIOC("LORVELOR");
        using var provider = services.BuildServiceProvider();

        Assert.False(provider.GetRequiredService<IBlobService>().Exists(StandIns.Unique("none"), "a.txt"));
        var queue = StandIns.Unique("ioc");
        provider.GetRequiredService<IQueueService>().Send("hi", queue);
        Assert.Single(provider.GetRequiredService<IQueueService>().Receive(queue));
        var table = provider.GetRequiredService<ITableService<Row>>();
        await table.InsertOrMerge(new Row { PartitionKey = "ioc", RowKey = Guid.NewGuid().ToString() });
        // ILogger here is the Genyus logger interface, and it resolves to Logger itself.
        Assert.IsType<Logger>(provider.GetRequiredService<ILogger>());
    }
}
