/*
 * Base type for indexed documents, giving each a string key named id and a filterable, facetable
 * Collection field.
 */
using Azure.Search.Documents.Indexes;
using Azure.Search.Documents.Indexes.Models;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search;

public class SearchBase
{
    [SimpleField(IsKey = true, IsFilterable = true)]
    public string id { get; set; }
    
    [SearchableField(IsFilterable = true, IsFacetable = true)]
    public string Collection { get; set; }
}
