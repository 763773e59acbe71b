/*
 * Declares Azure Table Storage access for one entity type T: insert, insert-or-replace,
 * insert-or-merge, update and delete of single entities, reads and existence checks by partition
 * and row key, paged reads, and synchronous batch writes. Reads are generic in T1, so a row can
 * come back as an ITableEntity type other than T, provided it has a parameterless constructor.
 * GetRangeRows pages by page size and continuation token over a filter string, one partition,
 * several partitions or the whole table.
 */
using Azure;
using Azure.Data.Tables;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Tables
{
    public interface ITableService<T> where T : class, ITableEntity
    {
        Task Insert(T entity);
        Task<Response> InsertOrReplace(T entity);
        Task<Response> InsertOrMerge(T entity);
        Task<Response> Update(T entity);
        Task<Response> Delete(T entity);
        Task<T1?> FirstOrDefault<T1>(string partitionKey, string rowKey, IEnumerable<string>? select = default) where T1 : class, ITableEntity, new();
        Task<bool> Exist<T1>(string partitionKey, string rowKey) where T1 : class, ITableEntity, new();
        Task<Page<T1>> GetRangeRows<T1>(string filter, int pageSize, string continuationToken) where T1 : class, ITableEntity, new();
        Task<Page<T1>> GetRangeRows<T1>(string partitionKey, int pageSize, string continuationToken, IEnumerable<string>? select = default) where T1 : class, ITableEntity, new();
        Task<Page<T1>> GetRangeRows<T1>(List<string> partitionKey, int pageSize, string continuationToken, IEnumerable<string>? select = default) where T1 : class, ITableEntity, new();
        Task<Page<T1>> GetRangeRows<T1>(int pageSize, string continuationToken, IEnumerable<string>? select = default) where T1 : class, ITableEntity, new();
        void InsertOrMergeBatch(IEnumerable<T> entities);
        void InsertOrReplaceBatch(IEnumerable<T> entities);
    }
}
