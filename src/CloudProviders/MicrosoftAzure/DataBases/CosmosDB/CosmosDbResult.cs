/*
 * Carries query results of type T together with the request charge, round trips, elapsed seconds
 * and continuation token; Count, Query and ContinuationToken can only be set from within this
 * assembly.
 */
using System.Collections.Generic;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB
{
    /// <summary>
    /// Cosmos query return helper object.
    /// </summary>
    public class CosmosDbResult<T>
    {
        public List<T> Items { get; set; }

        public double RequestCharge { get; set; }
        public int Count { get; internal set; }
        public string Query { get; internal set; }
        public string ContinuationToken { get; internal set; }
        public int RoundTrips { get; set; }
        public double TotalSeconds { get; set; }
    }
}
