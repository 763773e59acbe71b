/*
 * Declares Cosmos DB access for item types derived from CosmosDbBase: database and container
 * creation, plus create, upsert, delete and point reads by a Guid id and a partition key string.
 * Queries are given as LINQ expressions. Most query overloads return CosmosDbResult<T> and page in
 * one of three ways: by continuation token, by take and skip, or by a maximum item count with a
 * time limit. One GetItemsAsync takes a list of id and PartitionKey pairs instead of a predicate.
 * Sorting goes by an order expression or an order query string, selected through OrderType.
 */
using System.Linq.Expressions;
using Microsoft.Azure.Cosmos;
using LORVELOR.Guru.Framework.Base.Utils;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

public interface ICosmosDbService<T> where T : CosmosDbBase
{
    Task CreateDatabase(string databaseId, string containerId);
    Task<ItemResponse<T>> CreateItemAsync(T item);
    Task<T> UpsertItemAsync(T item);
    Task DeleteItemAsync(Guid id, string partitionKey);
    Task<CosmosDbResult<T>> GetItemsAsync(IReadOnlyList<(string, PartitionKey)> items);
    Task<T> GetItemAsync(Guid id, string partitionKey);
    Task<ItemResponse<T>> GetItemAsyncResult(Guid id, string partitionKey);
    Task<FeedResponse<J>> GetItemAsyncResult<J>(Guid id, string partitionKey, List<string> properties);
    Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate);
    Task<List<T>> GetItemsAsync(Expression<Func<T, bool>> predicate);
    Task<int> CountItemsAsync(Expression<Func<T, bool>> predicate);
    Task<List<T>> GetItemsAsync();
    Task<CosmosDbResult<T>> GetItemsAsync(Expression<Func<T, bool>> wherePredicate, QueryRequestOptions options = null,
        string continuationToken = null, OrderType order = OrderType.Unordered,
        Expression<Func<T, Object>> orderPredicate = null, string orderQuery = null);
    Task<CosmosDbResult<T>> QueryItemsAsync(Expression<Func<T, bool>> predicate,
        string continuationToken = null, int? maxItemCount = -1, int timeBreak = 60);
    Task<CosmosDbResult<T>> GetItemsAsync(Expression<Func<T, bool>> wherePredicate, int take, int skip,
        OrderType order = OrderType.Unordered, Expression<Func<T, object>> orderPredicate = null,
        string orderQuery = null);
    Task<List<Guid>> OnlyGetExistIds(List<Guid> ids);
}
