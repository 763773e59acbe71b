/*
 * Runs one SQL query against a single Cosmos DB container and gathers every result page into
 * memory as items of type T. The client and container are made once in the constructor and reused
 * by each query until Dispose releases the client.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Azure.Cosmos;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB
{

    /// <summary>
    /// Runs queries against one container, reading results as T. Disposing it releases its client.
    /// </summary>
    public class CosmosDbConnector<T> : IDisposable
    {
        private readonly CosmosClient _client;
        private readonly Container _container;

        public CosmosDbConnector(string connectionString, string databaseName, string containerName)
        {
            _client = new CosmosClient(connectionString);

            _container = _client.GetContainer(databaseName, containerName);
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        public async Task<object> ExecuteCosmosQuery(string query)
        {
            QueryDefinition queryDefinition = new QueryDefinition(query);
            FeedIterator<T> queryResultsIterator = _container.GetItemQueryIterator<T>(queryDefinition);

            var list = new List<T>();
            while (queryResultsIterator.HasMoreResults)
            {
                list.AddRange(await queryResultsIterator.ReadNextAsync());
            }

            // The return type depends on the row count: exactly one row comes back as a bare T,
            // while zero or several rows come back as a List<T>, so an empty result is an empty
            // list rather than null and callers must check the runtime type.
            if (list.Count == 1)
            {
                return list[0];
            }
            else
            {
                return list;
            }
        }
    }
}
