using System.Net;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.Utils;
using Microsoft.Azure.Cosmos;

namespace LORVELOR.Guru.Framework.Base.Tests;

/// <summary>
/// The connector test filters on c.pk and gets the seeded items back, so PartitionKey from
/// CosmosDbBase is stored as pk.
/// </summary>
public class Customer : CosmosDbBase
{
    public string Name { get; set; }
    public int Age { get; set; }
}

public class CosmosTests
{
    private static readonly ICosmosDbService<Customer> Cosmos = new CosmosDbService<Customer>(StandIns.Configuration);

    /// <summary>
    /// Items are created one after another in the given order and named from their age (30 gives
    /// N30); four ages take over three seconds of delays.
    /// </summary>
    private static async Task<List<Customer>> Seed(params int[] ages)
    {
        var partition = StandIns.Unique("p");
        var customers = new List<Customer>();
        foreach (var age in ages)
        {
            // _ts has a resolution of one second: each item gets its own.
            if (customers.Count > 0) await Task.Delay(1100);
            customers.Add((await Cosmos.CreateItemAsync(new Customer { Id = Guid.NewGuid(), PartitionKey = partition, Name = $"N{age}", Age = age })).Resource);
        }
        return customers;
    }

    [Fact]
    public async Task Cosmos_CreateUpsertReadAndDelete()
    {
        var customer = (await Seed(30)).Single();
        Assert.NotNull(customer._etag);
        // Creating an id that already exists fails with 409 Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await Assert.ThrowsAsync<CosmosException>(() => Cosmos.CreateItemAsync(customer))).StatusCode);

        customer.Age = 31;
        var updated = await Cosmos.UpsertItemAsync(customer);
        Assert.Equal(31, updated.Age);
        // A repeated upsert with this object is expected to fail with 412 PreconditionFailed,
        // because the first upsert changed the stored item's etag.
        Assert.Equal(HttpStatusCode.PreconditionFailed, (await Assert.ThrowsAsync<CosmosException>(() => Cosmos.UpsertItemAsync(customer))).StatusCode);

        Assert.Equal(31, (await Cosmos.GetItemAsync(customer.Id, customer.PartitionKey)).Age);
        // Name was never changed, so it is still N30.
        Assert.Equal("N30", (await Cosmos.GetItemAsyncResult(customer.Id, customer.PartitionKey)).Resource.Name);
        // An unknown id gives null instead of an exception, from both getters.
        Assert.Null(await Cosmos.GetItemAsync(Guid.NewGuid(), customer.PartitionKey));
        Assert.Null(await Cosmos.GetItemAsyncResult(Guid.NewGuid(), customer.PartitionKey));
        var partial = Assert.Single(await Cosmos.GetItemAsyncResult<Dictionary<string, object>>(customer.Id, customer.PartitionKey, ["Name", "Age"]));
        // Only the two requested fields are expected back; the keys are sorted before comparing.
        Assert.Equal(new[] { "Age", "Name" }, partial.Keys.Order());

        await Cosmos.DeleteItemAsync(customer.Id, customer.PartitionKey);
        Assert.Null(await Cosmos.GetItemAsync(customer.Id, customer.PartitionKey));
        var inNewDatabase = new CosmosDbService<Customer>(StandIns.With("CosmosDb:DatabaseId", StandIns.Unique("db")));
        // The same item can still be created in another database, named through StandIns.Unique.
        Assert.Equal("N30", (await inNewDatabase.CreateItemAsync(customer)).Resource.Name);
    }

    [Fact]
    public async Task Cosmos_QueriesCountsAndPages()
    {
        var seeded = await Seed(40, 20, 80, 60);
        var partition = seeded[0].PartitionKey;

        var many = await Cosmos.GetItemsAsync([(seeded[0].Id.ToString(), new PartitionKey(partition)), (seeded[2].Id.ToString(), new PartitionKey(partition)), (Guid.NewGuid().ToString(), new PartitionKey(partition))]);
        // The random third id is simply absent from the result.
        Assert.Equal(new[] { 40, 80 }, many.Items.Select(c => c.Age).Order());
        Assert.Equal(40, (await Cosmos.FirstOrDefaultAsync(c => c.PartitionKey == partition && c.Name == "N40")).Age);
        Assert.Null(await Cosmos.FirstOrDefaultAsync(c => c.PartitionKey == partition && c.Age > 100));
        // Ages 40, 80 and 60 are over 30; for the count that follows, 40 and 20 are under 50.
        Assert.Equal(3, (await Cosmos.GetItemsAsync(c => c.PartitionKey == partition && c.Age > 30)).Count);
        Assert.Equal(2, await Cosmos.CountItemsAsync(c => c.PartitionKey == partition && c.Age < 50));
        Assert.Superset(seeded.Select(c => c.Id).ToHashSet(), (await Cosmos.GetItemsAsync()).Select(c => c.Id).ToHashSet());

        var newestFirst = await Cosmos.GetItemsAsync(c => c.PartitionKey == partition, new QueryRequestOptions());
        // With no order given, items are expected newest first by _ts: the seeding order 40, 20,
        // 80, 60, reversed.
        Assert.Equal(new[] { 60, 80, 20, 40 }, newestFirst.Items.Select(c => c.Age));
        var byAgeDesc = await Cosmos.GetItemsAsync(c => c.PartitionKey == partition, null, null, OrderType.Desc, c => c.Age);
        Assert.Equal(new[] { 80, 60, 40, 20 }, byAgeDesc.Items.Select(c => c.Age));
        var byName = await Cosmos.GetItemsAsync(c => c.PartitionKey == partition, null, null, OrderType.FromString, orderQuery: "Name desc");
        // Names N80 to N20 sort as text in the same order as the ages, because every age has two
        // digits.
        Assert.Equal(new[] { 80, 60, 40, 20 }, byName.Items.Select(c => c.Age));

        var first = await Cosmos.QueryItemsAsync(c => c.PartitionKey == partition, maxItemCount: 3);
        var rest = await Cosmos.QueryItemsAsync(c => c.PartitionKey == partition, first.ContinuationToken, 3);
        // The first page holds three items, and the continuation token returns the last one.
        Assert.Equal((3, 1), (first.Count, rest.Count));
        Assert.Equal(seeded.Select(c => c.Id).Order(), first.Items.Concat(rest.Items).Select(c => c.Id).Order());

        Assert.Equal(2, (await Cosmos.GetItemsAsync(c => c.PartitionKey == partition, 2, 1)).Count);
        var page = await Cosmos.GetItemsAsync(c => c.PartitionKey == partition, 2, 1, OrderType.FromString, orderQuery: "Age asc");
        // The two numbers act as take 2 after skip 1: ascending ages 20, 40, 60, 80 give 40 and
        // 60.
        Assert.Equal(new[] { 40, 60 }, page.Items.Select(c => c.Age));
        var byText = await Cosmos.GetItemsAsync(c => c.PartitionKey == partition, 2, 1, OrderType.Asc, orderQuery: "Age asc");
        Assert.Equal(new[] { 40, 60 }, byText.Items.Select(c => c.Age));
        var ascending = await Cosmos.GetItemsAsync(c => c.PartitionKey == partition, 3, 0, OrderType.Asc, c => c.Age);
        Assert.Equal(new[] { 20, 40, 60 }, ascending.Items.Select(c => c.Age));
    }

    [Fact]
    public async Task Cosmos_ConnectorQueriesInDirectMode()
    {
        var seeded = await Seed(50, 70);
        var configuration = StandIns.Configuration;
        using var connector = new CosmosDbConnector<Customer>($"AccountEndpoint={configuration["CosmosDb:AccountEndpoint"]};AccountKey={configuration["CosmosDb:AccountKey"]};",
            configuration["CosmosDb:DatabaseId"], "Customers");
        var inPartition = $"SELECT * FROM c WHERE c.pk = '{seeded[0].PartitionKey}'";

        var both = Assert.IsType<List<Customer>>(await connector.ExecuteCosmosQuery(inPartition));
        Assert.Equal(seeded.Select(c => c.Id).Order(), both.Select(c => c.Id).Order());
        // With one matching row the connector is expected to return a single Customer instead of a
        // list; only age 70 passes Age > 60.
        var one = Assert.IsType<Customer>(await connector.ExecuteCosmosQuery(inPartition + " AND c.Age > 60"));
        Assert.Equal(seeded[1].Id, one.Id);
    }

    [Fact]
    public async Task Cosmos_OnlyGetExistIdsByPrefixPartition()
    {
        var stored = new List<Guid>();
        foreach (var _ in Enumerable.Range(0, 3))
        {
            var id = Guid.NewGuid();
            // The partition key is the first four characters of the id's text, so an id beginning
            // ab12 goes to partition ab12. OnlyGetExistIds, given only ids, is expected to find
            // each of these items.
            await Cosmos.CreateItemAsync(new Customer { Id = id, PartitionKey = id.ToString()[..4], Name = "prefix" });
            stored.Add(id);
        }

        var existing = await Cosmos.OnlyGetExistIds([.. stored, Guid.NewGuid(), Guid.NewGuid()]);
        // The two random ids are left out.
        Assert.Equal(stored.Order(), existing.Order());
    }
}
