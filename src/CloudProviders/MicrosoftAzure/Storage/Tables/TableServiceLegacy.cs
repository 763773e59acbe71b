using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure;
using Azure.Data.Tables;
using Microsoft.Extensions.Configuration;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.AppConfiguration;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Tables
{
    /// <summary>
    /// Service for managing entities in the Azure Storage
    /// </summary>
    public class TableServiceLegacy<T> : ITableService<T> where T : class, ITableEntity
    {
        private readonly TableClient _tableClient;

        /// <summary>
        /// Service Constructor
        /// </summary>
        /// <param name="tableName">Table Name</param>
        public TableServiceLegacy(string tableName = "", string connectionStringConfig = "Storage:Default")
        {
            IConfiguration configuration = ConfigurationService.Instance;

            if (string.IsNullOrEmpty(tableName))
            {
                // With no table name given, the table is named after the entity type, so every
                // type gets its own table by default.
                tableName = typeof(T).Name;
            }
            
            // The connection string is read from configuration under the given key. The default
            // key is "Storage:Default".
            _tableClient = new TableClient(configuration[connectionStringConfig], tableName);
            _tableClient.CreateIfNotExists();
        }

        /// <summary>
        /// Insert a record in the table
        /// </summary>
        public async Task Insert(T entity)
        {
            // This fails if an entity with the same partition and row key already exists.
            await _tableClient.AddEntityAsync(entity);
        }

        /// <summary>
        /// Insert or Update a record in the table
        /// </summary>
        public async Task<Response> InsertOrReplace(T entity)
        {
            // Replace mode drops stored properties that the given entity does not carry.
            return await _tableClient.UpsertEntityAsync(entity, TableUpdateMode.Replace);
        }

        /// <summary>
        /// Insert or Update a record in the table
        /// </summary>
        public async Task<Response> InsertOrMerge(T entity)
        {
            // Merge mode keeps stored properties that the given entity does not carry.
            return await _tableClient.UpsertEntityAsync(entity, TableUpdateMode.Merge);
        }

        /// <summary>
        /// Update a record in the table
        /// </summary>
        public async Task<Response> Update(T entity)
        {
            // ETag.All makes the update apply whatever the stored version is. The entity must
            // already exist, and its properties are merged, not replaced.
            return await _tableClient.UpdateEntityAsync(entity, ETag.All, TableUpdateMode.Merge);
        }

        /// <summary>
        /// Delete a record in the table
        /// </summary>
        public async Task<Response> Delete(T entity)
        {
            // Only the keys are used, and the delete does not check the entity's version.
            return await _tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
        }

        /// <summary>
        /// Get the first record or default
        /// </summary>
        public async Task<T2> FirstOrDefault<T2>(string partitionKey, string rowKey, IEnumerable<string> select = null) where T2 : class, ITableEntity, new()
        {
            NullableResponse<T2> entityResult = await _tableClient.GetEntityIfExistsAsync<T2>(partitionKey, rowKey, select);
            // A missing entity gives a response without a value. In that case null is returned
            // rather than an exception being thrown.
            if (entityResult.HasValue && entityResult.Value != null)
            {
                return entityResult.Value;
            }

            return default(T2);
        }

        /// <summary>
        /// Check if the entity exists
        /// </summary>
        public async Task<bool> Exist<T2>(string partitionKey, string rowKey) where T2 : class, ITableEntity, new()
        {
            // Only existence is checked here, but the lookup still asks for the whole entity.
            return (await _tableClient.GetEntityIfExistsAsync<T2>(partitionKey, rowKey)).HasValue;
        }

        /// <summary>
        /// Get rows using a pagination strategy
        /// </summary>
        /// <param name="filter">a property to filter results in a Query-Like string</param>
        /// <param name="continuationToken">Fetches the next page, will be returned in the Response Headers with a key named x-ms-continuation</param>
        public async Task<Page<T2>> GetRangeRows<T2>(string filter, int pageSize, string continuationToken) where T2 : class, ITableEntity, new()
        {
            // The filter string is passed as is to the table query, and pageSize sets the maximum
            // rows per page.
            AsyncPageable<T2> queryResults = _tableClient.QueryAsync<T2>(filter, pageSize);
            IAsyncEnumerable<Page<T2>> pageResults = queryResults.AsPages(continuationToken);
            await using IAsyncEnumerator<Page<T2>> enumerator = pageResults.GetAsyncEnumerator();
            // Only the first page is read. Its continuation token is what the caller passes back
            // in to get the next page. A null token starts from the beginning.
            await enumerator.MoveNextAsync();
            return enumerator.Current;
        }

        /// <summary>
        /// Gets all the rows in the table that address a specific partitionKey
        /// </summary>
        /// <param name="partitionKey">PartitionKey</param>
        /// <param name="pageSize">The Page Size used for pagination</param>
        /// <param name="continuationToken">a header to fetch the next Page, will be returned in the Response Headers with a key named x-ms-continuation</param>
        public async Task<Page<T2>> GetRangeRows<T2>(string partitionKey, int pageSize, string continuationToken, IEnumerable<string> select = null) where T2 : class, ITableEntity, new()
        {
            // This filters on partition key only. Rows from every row key in the partition are
            // paged through.
            AsyncPageable<T2> queryResults = _tableClient.QueryAsync<T2>(x => x.PartitionKey == partitionKey, pageSize, select);
            IAsyncEnumerable<Page<T2>> pageResults = queryResults.AsPages(continuationToken);
            await using IAsyncEnumerator<Page<T2>> enumerator = pageResults.GetAsyncEnumerator();
            await enumerator.MoveNextAsync();
            return enumerator.Current;
        }

        /// <summary>
        /// Gets all the rows in the table that address a list of specific partitionKeys
        /// </summary>
        /// <param name="partitionKey">PartitionKey</param>
        /// <param name="pageSize">The Page Size used for pagination</param>
        /// <param name="continuationToken">a header to fetch the next Page</param>
        public async Task<Page<T2>> GetRangeRows<T2>(List<string> partitionKey, int pageSize, string continuationToken, IEnumerable<string> select = null) where T2 : class, ITableEntity, new()
        {
            // The list becomes a filter with one equality test per key, so its contents at the time
            // the query is built decide which partitions are matched.
            string filter = string.Join(" or ", partitionKey.Select(key => TableClient.CreateQueryFilter($"PartitionKey eq {key}")));
            AsyncPageable<T2> queryResults = _tableClient.QueryAsync<T2>(filter, pageSize, select);
            IAsyncEnumerable<Page<T2>> pageResults = queryResults.AsPages(continuationToken);
            await using IAsyncEnumerator<Page<T2>> enumerator = pageResults.GetAsyncEnumerator();
            await enumerator.MoveNextAsync();
            return enumerator.Current;
        }

        /// <summary>
        /// Gets all the rows in the table
        /// </summary>
        /// <param name="pageSize">The Page Size used for pagination</param>
        /// <param name="continuationToken">a header to fetch the next Page</param>
        public async Task<Page<T2>> GetRangeRows<T2>(int pageSize, string continuationToken, IEnumerable<string> select = null) where T2 : class, ITableEntity, new()
        {
            // This condition exists to give the query a filter. Only rows with a non-empty
            // partition key are returned.
            AsyncPageable<T2> queryResults = _tableClient.QueryAsync<T2>(x => x.PartitionKey != "", pageSize, select);
            IAsyncEnumerable<Page<T2>> pageResults = queryResults.AsPages(continuationToken);
            await using IAsyncEnumerator<Page<T2>> enumerator = pageResults.GetAsyncEnumerator();
            await enumerator.MoveNextAsync();
            return enumerator.Current;
        }

        /// <summary>
        /// Insert or merge multiple records in a Batch
        /// </summary>
        public void InsertOrMergeBatch(IEnumerable<T> entities)
        {
            // Each chunk runs as its own task, and the call blocks until every task has finished.
            Task.WaitAll(
                SplitBatchList(entities).Select(list =>
                    Task.Factory.StartNew(() =>
                    {
                        // A table transaction can only hold entities that share one partition key,
                        // and at most one hundred actions. This is why entities are grouped by
                        // partition key and chunks are capped at one hundred.
                        List<TableTransactionAction> transactions = list.Select(entity => new TableTransactionAction(TableTransactionActionType.UpsertMerge, entity)).ToList();
                        _tableClient.SubmitTransaction(transactions);
                    })
                ).ToArray());
        }

        /// <summary>
        /// Inserts or replaces multiple records in a batch
        /// </summary>
        public void InsertOrReplaceBatch(IEnumerable<T> entities)
        {
            Task.WaitAll(
                SplitBatchList(entities).Select(list =>
                    Task.Factory.StartNew(() =>
                    {
                        List<TableTransactionAction> transactions = list.Select(entity => new TableTransactionAction(TableTransactionActionType.UpsertReplace, entity)).ToList();
                        _tableClient.SubmitTransaction(transactions);
                    })
                ).ToArray());
        }

        /// <summary>
        /// Splits a list in smaller lists to avoid bulk limitations
        /// </summary>
        /// <param name="list">list to iterate over</param>
        private static IEnumerable<List<T>> SplitBatchList(IEnumerable<T> list, int max = 100)
        {
            List<List<T>> batchLists = new List<List<T>>();
            try
            {
                // A transaction holds one partition key only, so each key's entities are cut apart.
                // Their count is taken once up front so the loop knows how many chunks of max items
                // to cut.
                foreach (var group in list.GroupBy(entity => entity.PartitionKey))
                {
                    int count = group.Count();
                    for (int i = 0; i < count; i += max)
                    {
                        // Each chunk covers positions i to i+max-1. For example, 250 entities with
                        // max 100 give chunks of 100, 100 and 50. An empty input gives no chunks.
                        batchLists.Add(group.Skip(i).Take(max).ToList());
                    }
                }
            }
            catch(Exception e)
            {
                throw e;
            }

            return batchLists;
        }
    }
}
