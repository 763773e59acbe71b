using Newtonsoft.Json;
using System;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB
{

    /// <summary>
    /// Base record for stored documents; id and pk map to the document and partition key fields.
    /// </summary>
    public class CosmosDbBase
    {
        [JsonPropertyAttribute(PropertyName = "id", Required = Required.Default)]
        public Guid Id { get; set; }
        [JsonPropertyAttribute(PropertyName = "pk", Required = Required.Default)]
        public string PartitionKey { get; set; }
        /// <summary>
        /// A null ttl is left out of the JSON, so the container default applies.
        /// </summary>
        [JsonPropertyAttribute(PropertyName = "ttl", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public int? ttl { get; set; }
        // _rid: Azure Cosmos DB resource identifier. (Read-only)
        public string _rid { get; set; }
        // _self: Addressable URI for the resource. (Read-only)
        public string _self { get; set; }
        /// <summary>
        /// _etag: Version tag used for optimistic concurrency. (Read-only)
        /// </summary>
        public string _etag { get; set; }
        // _ts: Last Updated Timestamp in epoch time. (Read-only)
        public ulong _ts { get; set; }
        // _attachments: Addressable path for the attachments resource. (Read-only)
        public string _attachments { get; set; }

        /// <summary>
        /// Flags and audit fields are stored as ordinary properties and are only set by callers.
        /// </summary>
        public bool Deleted { get; set; }
        public bool Disabled { get; set; }
        public string LastModifiedAuthor { get; set; }
        public string Author { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ChangedAt { get; set; }
    }
}
