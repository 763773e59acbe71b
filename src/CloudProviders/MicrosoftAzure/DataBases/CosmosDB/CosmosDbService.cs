/*
 * Wraps one Cosmos DB container per entity type T. The container is named by pluralizing T's type
 * name and uses the partition key path /pk. The constructor builds a bulk-enabled client from
 * configuration, creates the database and container if they are absent, and keeps both for every
 * later call. Point reads and writes pass the item's id and partition key value. Queries either
 * run LINQ predicates through the SDK or build SQL text with PrepareQuery, which extracts the
 * SDK's query text and splices in an ORDER BY. Most query methods return a CosmosDbResult carrying
 * the items, request charge, round trips and continuation token.
 */
using System.Dynamic;
using System.Linq.Expressions;
using Humanizer;
using Microsoft.Azure.Cosmos;
using Microsoft.Azure.Cosmos.Linq;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using LORVELOR.Guru.Framework.Base.Utils;
using System.Net;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

/// <summary>
///     Classe com os métodos abstraidos para trabalhar com o CosmosDB na API
/// </summary>
/// <typeparam name="T"></typeparam>
public class CosmosDbService<T> : ICosmosDbService<T> where T : CosmosDbBase
{
    /// <summary>
    /// Set only in the constructor, in Gateway or Direct mode, with bulk execution enabled; every
    /// method shares it.
    /// </summary>
    private readonly CosmosClient _client;
    private readonly Container _container;

    /// <summary>
    /// A non-empty CosmosDb:ConnectionMode setting overrides the connectionMode argument, and a
    /// null or empty databaseId falls back to CosmosDb:DatabaseId. Construction blocks until the
    /// database and container exist.
    /// </summary>
    public CosmosDbService(IConfiguration configuration, string databaseId = null
        , string connectionMode = "direct")
    {
        var endpoint = configuration["CosmosDb:AccountEndpoint"];
        var key = configuration["CosmosDb:AccountKey"];

        // If building the client in the chosen mode throws, the catch builds it again in Gateway
        // mode with the same endpoint and key. For example, a null connectionMode with no setting
        // throws at ToLower and ends up in Gateway mode.
        try
        {
            if (!string.IsNullOrEmpty(configuration["CosmosDb:ConnectionMode"]))
            {
                connectionMode = configuration["CosmosDb:ConnectionMode"];
            }

            // The comparison ignores case, so "Gateway" selects gateway mode, while "direct" or
            // any other text selects Direct.
            if (connectionMode.ToLower() == "gateway")
            {
                _client = new CosmosClient(endpoint, key
                    , new CosmosClientOptions { AllowBulkExecution = true, ConnectionMode = ConnectionMode.Gateway });
            }
            else
            {
                _client = new CosmosClient(endpoint, key
                    , new CosmosClientOptions { AllowBulkExecution = true, ConnectionMode = ConnectionMode.Direct });
            }
        }
        catch (Exception)
        {
            _client = new CosmosClient(endpoint, key
                , new CosmosClientOptions { AllowBulkExecution = true, ConnectionMode = ConnectionMode.Gateway });
        }
        

        if (string.IsNullOrEmpty(databaseId))
        {
            databaseId = configuration["CosmosDb:DatabaseId"];
        }

        // Humanizer pluralizes the type name, so an entity type named Customer is stored in a
        // container named Customers.
        var containerId = typeof(T).Name.Pluralize();
        // Blocks on the async creation so the database and container exist before any method uses
        // _container.
        CreateDatabase(databaseId, containerId).GetAwaiter().GetResult();

        _container = _client.GetContainer(databaseId, containerId);
    }

    /// <summary>
    /// Creates the database if it is absent, then the container with partition key path /pk. An
    /// existing database or container is left unchanged, including its partition key definition.
    /// </summary>
    public async Task CreateDatabase(string databaseId, string containerId)
    {
        await (await _client.CreateDatabaseIfNotExistsAsync(databaseId)).Database.CreateContainerIfNotExistsAsync(containerId, "/pk");
    }

    public async Task<ItemResponse<T>> CreateItemAsync(T item)
    {
        // The partition key comes from item.PartitionKey and must equal the value the stored
        // document holds at /pk.
        return await _container.CreateItemAsync(item, new PartitionKey(item.PartitionKey));
    }

    public async Task<T> UpsertItemAsync(T item)
    {
        // Setting IfMatchEtag from item._etag makes the write conditional on that etag. If the
        // stored document has changed since it was read, the service rejects the upsert and the
        // SDK throws a CosmosException; a null etag adds no condition.
        return (await _container.UpsertItemAsync(item, new PartitionKey(item.PartitionKey), new ItemRequestOptions()
        {
            IfMatchEtag = item._etag 
        })).Resource;
    }

    public async Task DeleteItemAsync(Guid id, string partitionKey)
    {
        // The Guid is sent in its string form as the document id. A missing document surfaces as a
        // CosmosException from the SDK, because this method does not catch it.
        await _container.DeleteItemAsync<T>(id.ToString(),new PartitionKey(partitionKey));
    }

    /// <summary>
    /// Fetches every id and partition key pair in a single ReadMany call. Pairs with no stored
    /// document are simply absent, so 3 pairs with 1 missing give Count 2. Query is empty because
    /// no SQL text is built, and RoundTrips is fixed at 1.
    /// </summary>
    public async Task<CosmosDbResult<T>> GetItemsAsync(IReadOnlyList<(string, PartitionKey)> items)
    {
        var results = new List<T>();
        double requestChargeIte = 0;


        DateTime startDateTime = DateTime.UtcNow;

        var result = await _container.ReadManyItemsAsync<T>(items);

        requestChargeIte += result.RequestCharge;
        results.AddRange(result.Resource);


        return new CosmosDbResult<T>()
        {
            Items = results,
            RequestCharge = requestChargeIte,
            Count = results.Count,
            Query = "",
            RoundTrips = 1,
            ContinuationToken = null,
            TotalSeconds = DateTime.UtcNow.Subtract(startDateTime).TotalSeconds
        };
    }

    /// <summary>
    /// Only NotFound is turned into a null result; any other CosmosException propagates to the
    /// caller.
    /// </summary>
    public async Task<T> GetItemAsync(Guid id, string partitionKey)
    {
        try
        {
            var response = await _container.ReadItemAsync<T>(id.ToString(), new PartitionKey(partitionKey));
            return response.Resource;
        }
        catch (CosmosException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return default;
        }
    }

    /// <summary>
    /// Like GetItemAsync, but returns the whole response, so callers also see the request charge,
    /// etag and headers; it returns null when the document is not found.
    /// </summary>
    public async Task<ItemResponse<T>> GetItemAsyncResult(Guid id, string partitionKey)
    {
        try
        {
            var response = await _container.ReadItemAsync<T>(id.ToString(), new PartitionKey(partitionKey));
            return response;
        }
        catch (CosmosException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    public async Task<FeedResponse<J>> GetItemAsyncResult<J>(Guid id, string partitionKey, List<string> properties)
    {
        try
        {
            // Construindo a parte de seleção da consulta dinamicamente
            var selectClause = properties.Any()
                ? $"SELECT c.{string.Join(", c.", properties)}"
                : "SELECT *";

            var query = $"{selectClause} FROM c WHERE c.id = @id AND c.pk = @pk";
            var queryDefinition = new QueryDefinition(query)
                .WithParameter("@id", id.ToString())
                .WithParameter("@pk", partitionKey);
            var response = await _container.GetItemQueryIterator<J>(queryDefinition).ReadNextAsync();
            return response;
        }
        catch (CosmosException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    public async Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate)
    {
        // Take(1) limits the server result, but a page can still come back empty while a later one
        // holds the item, so pages are read until one has it; null when none does.
        var query = _container.GetItemLinqQueryable<T>().Where(predicate).Take(1).ToFeedIterator();

        T result = default;
        while (result == null && query.HasMoreResults)
        {
            var results = await query.ReadNextAsync();
            result = results.FirstOrDefault();
        }

        return result;
    }

    /// <summary>
    /// Materializes every document matching the predicate by draining all pages of the LINQ query
    /// into one list.
    /// </summary>
    public async Task<List<T>> GetItemsAsync(Expression<Func<T, bool>> predicate)
    {
        var queryable = _container.GetItemLinqQueryable<T>();

        var results = new List<T>();
        string? continuationToken = null;

        do
        {
            var query = queryable.Where(predicate).ToFeedIterator();

            while (query.HasMoreResults)
            {
                var response = await query.ReadNextAsync();
                continuationToken = response.ContinuationToken;
                results.AddRange(response);
            }
        } while (continuationToken != null);

        return results;
    }

    /// <summary>
    /// The SDK translates the predicate into a server-side COUNT, and the long result is cast to
    /// int.
    /// </summary>
    public async Task<int> CountItemsAsync(Expression<Func<T, bool>> predicate)
    {
        var query = _container.GetItemLinqQueryable<T>()
            .Where(predicate)
            .CountAsync();

        return (int)(await query);
    }

    /// <summary>
    /// Loads the entire container into memory, page by page, with no filter.
    /// </summary>
    public async Task<List<T>> GetItemsAsync()
    {
        IOrderedQueryable<T> queryable = _container.GetItemLinqQueryable<T>();

        var results = new List<T>();
        string? continuationToken = null;
        do
        {
            var query = queryable.ToFeedIterator();

            while (query.HasMoreResults)
            {
                var response = await query.ReadNextAsync();
                continuationToken = response.ContinuationToken;
                results.AddRange(response);
            }
        } while (continuationToken != null);

        return results;
    }

    /// <summary>
    /// Pages through filtered results using either a LINQ sort expression or a textual sort such as
    /// "name asc, age desc". Without options, or with MaxItemCount not above the rows already read,
    /// it stops after one page. The continuation token of the last page is returned so the caller
    /// can resume; TotalSeconds is not filled in.
    /// </summary>
    public async Task<CosmosDbResult<T>> GetItemsAsync(Expression<Func<T, bool>> wherePredicate,
        QueryRequestOptions options = null,
        string continuationToken = null, OrderType order = OrderType.Unordered,
        Expression<Func<T, Object>> orderPredicate = null, string orderQuery = null)
    {
        IOrderedQueryable<T> queryable = _container.GetItemLinqQueryable<T>();

        // When the caller gives no orderPredicate, and no textual sort or the order is Unordered,
        // results are ordered by the server timestamp _ts.
        if (orderPredicate == null && (string.IsNullOrEmpty(orderQuery) || order == OrderType.Unordered))
        {
            // Builds x => (object)x._ts from the getter declared on CosmosDbBase. The Convert
            // boxes the value, because the lambda must return object to fit Func<T, object>.
            var dyn = Expression.Parameter(typeof(T), "x");
            orderPredicate = Expression.Lambda<Func<T, Object>>(
                Expression.Convert(
                    Expression.Property(
                        dyn
                        , typeof(CosmosDbBase).GetMethod("get__ts")
                    )
                    , typeof(Object)
                )
                , dyn
            );
        }

        var results = new List<T>();
        double requestChargeIte = 0;
        int countIte = 0;
        string queryString = "";

        int roundTrips = 0;
        FeedIterator<T> query = null;
        do
        {
            // Each pass builds a new iterator that starts at the current continuationToken, so the
            // next page continues where the last one ended.
            query = null;

            // Sort by expression: the SQL comes from PrepareQuery without take, so it has no
            // OFFSET or LIMIT, and the options and continuation token are passed to the iterator.
            if (orderPredicate != null && string.IsNullOrEmpty(orderQuery))
            {
                queryString = PrepareQuery(wherePredicate, null, 0, queryable, orderQuery, order, orderPredicate);
                query = _container.GetItemQueryIterator<T>(queryString, continuationToken, options);
            }
            else
            {
                if (!string.IsNullOrEmpty(orderQuery))
                {
                    // Each comma-separated part must be a field name and a direction separated by
                    // a space. For example, "name asc, age DESC" becomes root["name"] ASC,
                    // root["age"] DESC. A field that repeats keeps its first position but takes
                    // its last direction.
                    Dictionary<string, string> sortOrder = new Dictionary<string, string>();
                    foreach (var order_ in orderQuery.Split(','))
                    {
                        var fieldOrder = order_.Trim().Split(' ');
                        // The escaped name is wrapped as root["..."], so field names that are not
                        // plain identifiers still work in SQL.
                        sortOrder["root[\"" + EscapeFieldName(fieldOrder[0]) + "\"]"] = NormalizeDirection(fieldOrder[1]);
                    }

                    var orderNew = "";

                    foreach (var ite in sortOrder)
                    {
                        orderNew += " " + ite.Key + " " + ite.Value + ",";
                    }

                    // Drops the trailing comma and the leading space left by the concatenation
                    // loop.
                    orderNew = orderNew.TrimEnd(',').Trim();

                    queryString = PrepareQuery(wherePredicate, null, 0, queryable, orderNew, order, orderPredicate);
                    query = _container.GetItemQueryIterator<T>(queryString, continuationToken, options);
                }
                else
                {
                    var queryableFiltred = _container.GetItemLinqQueryable<T>().Where(wherePredicate);
                    query = queryableFiltred.ToFeedIterator();
                }
            }

            // Reads one page per pass and adds its rows, request charge and count to the running
            // totals. For example, with MaxItemCount 100 and pages of 40 rows, the loop stops once
            // countIte reaches 120; with null options or MaxItemCount -1, the comparison fails and
            // only one page is read.
            roundTrips++;
            var response = await query.ReadNextAsync();
            continuationToken = response.ContinuationToken;
            results.AddRange(response);
            requestChargeIte += response.RequestCharge;
            countIte += response.Count;
        } while (query.HasMoreResults && countIte < options?.MaxItemCount);

        return new CosmosDbResult<T>()
        {
            Items = results,
            RequestCharge = requestChargeIte,
            Count = countIte,
            Query = queryString,
            RoundTrips = roundTrips,
            ContinuationToken = continuationToken
        };
    }

    /// <summary>
    /// Runs a LINQ query that can resume from continuationToken, reading pages while more exist,
    /// fewer than maxItemCount rows are collected, and less than timeBreak seconds have passed. A
    /// null maxItemCount becomes -1, which means no row limit. The returned token lets the caller
    /// continue later.
    /// </summary>
    public async Task<CosmosDbResult<T>> QueryItemsAsync(Expression<Func<T, bool>> predicate,
        string continuationToken = null, int? maxItemCount = -1, int timeBreak = 60)
    {
        DateTime startDateTime = DateTime.UtcNow;
        var requestOptions = new QueryRequestOptions();
        // Any value that is set, including the default -1, becomes the page size in the request
        // options. The service treats -1 as a dynamic page size.
        if (maxItemCount.HasValue)
            requestOptions.MaxItemCount = maxItemCount;
        else
            maxItemCount = -1;
        string queryString;

        var query = _container
            .GetItemLinqQueryable<T>(continuationToken: continuationToken, requestOptions: requestOptions)
            .Where(predicate);

        // The generated SQL text is captured only so it can be returned in the result's Query.
        queryString = query.ToQueryDefinition().QueryText;

        var feedIterator = query.ToFeedIterator();
        var results = new List<T>();
        string newContinuationToken = null;
        double requestChargeIte = 0;
        int countIte = 0;
        double acumulateRunTime = 0;
        int roundTrips = 0;
        // Elapsed time is checked only between pages, so a page already being read always
        // completes. With timeBreak 60, a read that starts at 59 seconds is still added to the
        // results.
        while (feedIterator.HasMoreResults && (maxItemCount < 0 || countIte < maxItemCount) &&
               acumulateRunTime < timeBreak)
        {
            var response = await feedIterator.ReadNextAsync();
            results.AddRange(response.Resource);
            newContinuationToken = response.ContinuationToken;
            requestChargeIte += response.RequestCharge;
            countIte += response.Count;
            roundTrips++;
            acumulateRunTime = DateTime.UtcNow.Subtract(startDateTime).TotalSeconds;
        }

        return new CosmosDbResult<T>()
        {
            Items = results,
            RequestCharge = requestChargeIte,
            Count = results.Count,
            Query = queryString,
            RoundTrips = roundTrips,
            ContinuationToken = newContinuationToken,
            TotalSeconds = acumulateRunTime
        };
    }

    /// <summary>
    /// Returns one window of results: Skip and Take compile to OFFSET and LIMIT, so skip 20 and
    /// take 10 yield rows 21 to 30 of the sorted set. With no sort arguments, or with order
    /// Unordered and no orderPredicate, the window is sorted by _ts descending.
    /// </summary>
    public async Task<CosmosDbResult<T>> GetItemsAsync(Expression<Func<T, bool>> wherePredicate, int take, int skip,
        OrderType order = OrderType.Unordered, Expression<Func<T, object>> orderPredicate = null,
        string orderQuery = null)
    {
        IOrderedQueryable<T> queryable = _container.GetItemLinqQueryable<T>();


        var results = new List<T>();
        double requestChargeIte = 0;
        string? continuationToken = null;
        int count = 0;
        string queryString = "";


        if (orderPredicate == null && (string.IsNullOrEmpty(orderQuery) || order == OrderType.Unordered))
        {
            var dyn = Expression.Parameter(typeof(T), "x");
            orderPredicate = Expression.Lambda<Func<T, Object>>(
                Expression.Convert(
                    Expression.Property(
                        dyn
                        , typeof(CosmosDbBase).GetMethod("get__ts")
                    )
                    , typeof(Object)
                )
                , dyn
            );
        }


        int roundTrips = 0;
        do
        {
            FeedIterator<T> feedIterator = null;

            if (orderPredicate != null && string.IsNullOrEmpty(orderQuery))
            {
                queryString = PrepareQuery(wherePredicate, take, skip, queryable, orderQuery, order, orderPredicate);
                feedIterator = _container.GetItemQueryIterator<T>(queryString);
            }
            else
            {
                if (!string.IsNullOrEmpty(orderQuery))
                {
                    Dictionary<string, string> sortOrder = new Dictionary<string, string>();
                    foreach (var order_ in orderQuery.Split(','))
                    {
                        var fieldOrder = order_.Trim().Split(' ');
                        sortOrder["root[\"" + EscapeFieldName(fieldOrder[0]) + "\"]"] = NormalizeDirection(fieldOrder[1]);
                    }

                    var orderNew = "";

                    foreach (var ite in sortOrder)
                    {
                        orderNew += " " + ite.Key + " " + ite.Value + ",";
                    }

                    orderNew = orderNew.TrimEnd(',').Trim();

                    queryString = PrepareQuery(wherePredicate, take, skip, queryable, orderNew, order, orderPredicate);
                    feedIterator = _container.GetItemQueryIterator<T>(queryString);
                }
                else
                {
                    var queryableFiltred = _container.GetItemLinqQueryable<T>().Where(wherePredicate);
                    feedIterator = queryableFiltred.ToFeedIterator();
                }
            }


            // Drains every page of the window and accumulates the request charge, row count and
            // round trips.
            while (feedIterator.HasMoreResults)
            {
                roundTrips++;
                var response = await feedIterator.ReadNextAsync();
                continuationToken = response.ContinuationToken;

                results.AddRange(response);
                requestChargeIte += response.RequestCharge;
                count += response.Count;
            }
        } while (continuationToken != null);


        return new CosmosDbResult<T>()
        {
            Items = results,
            RequestCharge = requestChargeIte,
            Count = count,
            Query = queryString,
            RoundTrips = roundTrips,
            ContinuationToken = continuationToken
        };
    }

    /// <summary>
    /// Escapes backslashes first, then quotes, so a name like a"b becomes a\"b without escaping the
    /// added backslash twice.
    /// </summary>
    private static string EscapeFieldName(string fieldName)
    {
        return fieldName.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    /// <summary>
    /// Only "desc", in any letter case, gives DESC; every other value, including "descending" or an
    /// empty string, gives ASC.
    /// </summary>
    private static string NormalizeDirection(string direction)
    {
        return string.Equals(direction, "desc", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
    }

    /// <summary>
    /// Produces Cosmos SQL text from a LINQ queryable. When take has no value, OrderBy is used only
    /// for OrderType.Asc, and any other order with a predicate sorts descending. A non-empty
    /// orderQuery is inserted as an ORDER BY clause after translation.
    /// </summary>
    private static string PrepareQuery(Expression<Func<T, bool>> wherePredicate, int? take, int skip,
        IOrderedQueryable<T> queryable, string orderQuery, OrderType order,
        Expression<Func<T, object>> orderPredicate)
    {
        string queryString = "";

        if (!take.HasValue)
        {
            if (order == OrderType.Asc && orderPredicate != null)
            {
                queryString = queryable.Where(wherePredicate).OrderBy(orderPredicate).ToString();
            }
            else if (orderPredicate != null)
            {
                queryString = queryable.Where(wherePredicate).OrderByDescending(orderPredicate).ToString();
            }
            else
            {
                queryString = queryable.Where(wherePredicate).ToString();
            }
        }
        else
        {
            if (order == OrderType.Asc && orderPredicate != null)
            {
                queryString = queryable.Where(wherePredicate)
                    .OrderBy(orderPredicate)
                    .Skip(skip).Take(take.Value)
                    .ToString();
            }
            else if ((order == OrderType.Desc || order == OrderType.Unordered) && orderPredicate != null)
            {
                queryString = queryable.Where(wherePredicate)
                    .OrderByDescending(orderPredicate)
                    .Skip(skip).Take(take.Value)
                    .ToString();
            }
            else
            {
                // FromString, or a textual sort without an order predicate, adds no LINQ ordering;
                // ordering comes from the ORDER BY text inserted below. Unordered orders descending
                // above, as it does without take.
                queryString = queryable.Where(wherePredicate)
                    .Skip(skip).Take(take.Value)
                    .ToString();
            }
        }


        // ToString on the SDK's queryable returns JSON whose query property holds the SQL text. It
        // is parsed into an ExpandoObject so that property can be read dynamically.
        dynamic parsedObject =
            JsonConvert.DeserializeObject<ExpandoObject>(queryString, new ExpandoObjectConverter());

        string query = parsedObject.query;



        if (!string.IsNullOrEmpty(orderQuery))
        {
            // Cosmos SQL requires ORDER BY to come before OFFSET and LIMIT. For example, "...
            // WHERE x OFFSET 20 LIMIT 10" becomes "... WHERE x ORDER BY root["name"] ASC OFFSET 20
            // LIMIT 10"; without OFFSET, the clause is appended.
            if (query.Contains("OFFSET"))
            {
                query = query.Replace("OFFSET", "{{ORDERHERE}} OFFSET");
            }
            else
            {
                query = query + " {{ORDERHERE}}";
            }

            query = query.Replace("{{ORDERHERE}}", "ORDER BY " + orderQuery);
        }


        return query;
    }


    /// <summary>
    /// Treats the first four characters of each id's string form as its partition key. Ids are
    /// grouped by that prefix, and one query per group runs concurrently. For example, ids starting
    /// abcd and ef01 give two queries. The flattened results are ordered by group rather than input
    /// order, and an empty list returns an empty list without querying.
    /// </summary>
    public async Task<List<Guid>> OnlyGetExistIds(List<Guid> ids)
    {
        var idsExistentes = (await Task.WhenAll(ids
            .Select(x => x.ToString().Substring(0, 4)).Distinct()
            .Select(partition => GetIdsForPartition(ids, partition)).ToList())).SelectMany(x => x).ToList();

        return idsExistentes;
    }

    /// <summary>
    /// Selects the ids in this group, quotes each one for the IN list, and limits the match to
    /// documents whose pk equals the prefix. Every page is read, and each returned id string is
    /// parsed back into a Guid.
    /// </summary>
    private async Task<IEnumerable<Guid>> GetIdsForPartition(IEnumerable<Guid> ids, string partition)
    {
        var idsList = ids.Where(guid => guid.ToString().StartsWith(partition)).Select(guid => "'" + guid + "'");
        var idsString = string.Join(",", idsList);
        var sql = $"SELECT c.id FROM c WHERE c.id IN ({idsString}) AND c.pk = '{partition}'";

        FeedIterator<dynamic> query = _container.GetItemQueryIterator<dynamic>(sql);
        List<Guid> idsExistentes = new List<Guid>();
        while (query.HasMoreResults)
        {
            var r = await query.ReadNextAsync();
            idsExistentes.AddRange(r.Resource.Select(item => Guid.Parse((string)item.id)));
        }

        return idsExistentes;
    }
}
