/*
 * Wraps one Azure table, named after the entity type unless a name is given, with single-entity
 * writes, point reads, paged queries and batched upserts. The constructor opens the table client
 * and creates the table if needed, and every method then shares that one client. Point reads and
 * existence checks return default or false for a missing row instead of throwing. Each
 * GetRangeRows overload returns a single page, so callers pass that page's continuation token back
 * in to get the next one. Batch writes are split into groups by SplitBatchList, and each group is
 * sent as its own transaction.
 */
using Azure;
using Azure.Data.Tables;
using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Tables
{
    public class TableService<T> : ITableService<T> where T : class, ITableEntity
    {
        private readonly TableClient _tableClient;
        /// <summary>
        /// The connection string is read from the configuration key given, "Storage:Default" unless
        /// overridden, and the table is created synchronously here, so constructing the service
        /// makes a network call.
        /// </summary>
        public TableService(IConfiguration configuration, string tableName = "", string connectionStringConfig = "Storage:Default")
        {
            if (string.IsNullOrEmpty(tableName))
            {
                tableName = typeof(T).Name;
            }

            _tableClient = new TableClient(configuration[connectionStringConfig], tableName);
            _tableClient.CreateIfNotExists();
        }

        /// <summary>
        /// AddEntityAsync fails if a row with the same partition key and row key already exists,
        /// unlike the upsert methods below.
        /// </summary>
        public async Task Insert(T entity)
        {
            await _tableClient.AddEntityAsync(entity);
        }

        public async Task<Response> InsertOrReplace(T entity)
        {
            return await _tableClient.UpsertEntityAsync(entity, TableUpdateMode.Replace);
        }

        public async Task<Response> InsertOrMerge(T entity)
        {
            return await _tableClient.UpsertEntityAsync(entity, TableUpdateMode.Merge);
        }

        /// <summary>
        /// ETag.All makes the merge unconditional, overwriting whatever version is stored, but the
        /// row must already exist.
        /// </summary>
        public async Task<Response> Update(T entity)
        {
            return await _tableClient.UpdateEntityAsync(entity, ETag.All, TableUpdateMode.Merge);
        }

        public async Task<Response> Delete(T entity)
        {
            return await _tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
        }

        /// <summary>
        /// When the row is missing the response has no value and default (null) is returned; select
        /// limits which properties are fetched.
        /// </summary>
        public async Task<T1?> FirstOrDefault<T1>(string partitionKey, string rowKey, IEnumerable<string>? select = default) where T1 : class, ITableEntity, new()
        {
            var response = await _tableClient.GetEntityIfExistsAsync<T1>(partitionKey, rowKey, select);
            if (response.HasValue && response.Value != null)
            {
                return response.Value;
            }

            return default;
        }

        public async Task<bool> Exist<T1>(string partitionKey, string rowKey) where T1 : class, ITableEntity, new()
        {
            return (await _tableClient.GetEntityIfExistsAsync<T1>(partitionKey, rowKey)).HasValue;
        }

        public async Task<Page<T1>> GetRangeRows<T1>(string filter, int pageSize, string continuationToken) where T1 : class, ITableEntity, new()
        {
            // A null token starts at the first page; only one page from that point is read, and
            // its ContinuationToken feeds the next call.
            await using var enumerator = _tableClient.QueryAsync<T1>(filter, pageSize).AsPages(continuationToken).GetAsyncEnumerator();
            await enumerator.MoveNextAsync();
            return enumerator.Current;
        }

        public async Task<Page<T1>> GetRangeRows<T1>(string partitionKey, int pageSize, string continuationToken, IEnumerable<string>? select = default) where T1 : class, ITableEntity, new()
        {
            await using var enumerator = _tableClient.QueryAsync<T1>(x => x.PartitionKey == partitionKey, pageSize, select).AsPages(continuationToken).GetAsyncEnumerator();
            await enumerator.MoveNextAsync();
            return enumerator.Current;
        }

        public async Task<Page<T1>> GetRangeRows<T1>(List<string> partitionKey, int pageSize, string continuationToken, IEnumerable<string>? select = default) where T1 : class, ITableEntity, new()
        {
            // The list becomes a filter with one equality test per key.
            var filter = string.Join(" or ", partitionKey.Select(key => TableClient.CreateQueryFilter($"PartitionKey eq {key}")));
            // For keys a and b the filter reads PartitionKey eq 'a' or PartitionKey eq 'b', with
            // CreateQueryFilter quoting and escaping each value.
            await using var enumerator = _tableClient.QueryAsync<T1>(filter, pageSize, select).AsPages(continuationToken).GetAsyncEnumerator();
            await enumerator.MoveNextAsync();
            return enumerator.Current;
        }

        public async Task<Page<T1>> GetRangeRows<T1>(int pageSize, string continuationToken, IEnumerable<string>? select = default) where T1 : class, ITableEntity, new()
        {
            // This predicate matches every row whose partition key is not empty, so this overload
            // pages through the whole table apart from such rows.
            await using var enumerator = _tableClient.QueryAsync<T1>(x => x.PartitionKey != "", pageSize, select).AsPages(continuationToken).GetAsyncEnumerator();
            await enumerator.MoveNextAsync();
            return enumerator.Current;
        }

        public void InsertOrMergeBatch(IEnumerable<T> entities)
        {
            // Each batch of up to 100 entities sharing a partition key is built on its own task, and
            // the call blocks until all of those tasks have finished.
            Task.WaitAll(SplitBatchList(entities).Select(list => Task.Factory.StartNew(() =>
            {
                // On a per request basis we can never modify the same entity more than once.
                var batch = list.Select(entity => new TableTransactionAction(TableTransactionActionType.UpsertMerge, entity)).ToList();
                _tableClient.SubmitTransaction(batch);
            })).ToArray());
        }

        /// <summary>
        /// WaitAll rethrows task failures as an AggregateException; batches that already committed
        /// are not rolled back, since each transaction stands alone.
        /// </summary>
        public void InsertOrReplaceBatch(IEnumerable<T> entities)
        {
            Task.WaitAll(SplitBatchList(entities).Select(list => Task.Factory.StartNew(() =>
            {
                // On a per request basis we can never modify the same entity more than once.
                var batch = list.Select(entity => new TableTransactionAction(TableTransactionActionType.UpsertReplace, entity)).ToList();
                _tableClient.SubmitTransaction(batch);
            })).ToArray());
        }

        /// <summary>
        /// Example: 250 entities under key A and 30 under key B give lists of 100, 100 and 50 for A
        /// and one list of 30 for B, so no list exceeds max.
        /// </summary>
        private static IEnumerable<List<T>> SplitBatchList(IEnumerable<T> list, int max = 100)
        {
            var resultList = new List<List<T>>();
            try
            {
                // A transaction holds one partition key only, so each key's entities are cut apart.
                foreach (var group in list.GroupBy(entity => entity.PartitionKey))
                {
                    var listCount = group.Count();
                    for (int index = 0; index < listCount; index += max)
                    {
                        resultList.Add(group.Skip(index).Take(max).ToList());
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return resultList;
        }
    }
}
