/*
 * Manages one Azure AI Search index for documents of type T, with the index name, URL and key read
 * from configuration. An admin client handles the index itself. A search client for document work
 * is created only once the index is known to exist, either in the constructor or in
 * CreateIndexIfNotExists. When the index is missing at construction, CreateIndexIfNotExists must
 * run before any upload, delete or search, because those use the search client. The index schema
 * is built by reflection over T's public properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Azure;
using Azure.AI.FormRecognizer.DocumentAnalysis;
using Azure.Core.Serialization;
using Azure.Search.Documents;
using Azure.Search.Documents.Indexes;
using Azure.Search.Documents.Indexes.Models;
using Azure.Search.Documents.Models;
using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search;

public class SearchService<T> : ISearchService<T> where T : SearchBase
{
    private readonly SearchIndexClient _clientAdmin;
    private SearchClient? _clientSearch;
    private readonly string _indexName;
    private readonly Uri _serviceEndpoint;
    private readonly AzureKeyCredential _credential;
    
    public SearchService(IConfiguration configuration, string indexNameConfiguration = "Search:IndexName", string serviceUrlConfiguration = "Search:Url", string apiKeyConfiguration = "Search:ApiKey")
    {
        _serviceEndpoint = new Uri(configuration[serviceUrlConfiguration]);
        _credential = new AzureKeyCredential(configuration[apiKeyConfiguration]);
        _indexName = configuration[indexNameConfiguration];
        _clientAdmin = new SearchIndexClient(_serviceEndpoint, _credential);

        // Any failure of the lookup, including an index that does not exist, is swallowed and
        // leaves _clientSearch null.
        try
        {
            if (_clientAdmin.GetIndex(_indexName).HasValue)
            {
                _clientSearch = new SearchClient(_serviceEndpoint, _indexName, _credential);
            }
        }
        catch (Exception ex)
        {
            // ignored
        }
    }
    
    /// <summary>
    /// Returns false when the index already exists and true after creating it. Either way, the
    /// search client is set afterwards.
    /// </summary>
    public async Task<bool> CreateIndexIfNotExists()
    {
        try
        {
            // GetIndexAsync throws when the index is missing, which lands in the catch and falls
            // through to creation.
            if ((await _clientAdmin.GetIndexAsync(_indexName)).HasValue)
            {
                if (_clientSearch == null)
                {
                    _clientSearch = new SearchClient(_serviceEndpoint, _indexName, _credential);
                }
                return false;
            }
        }
        catch (Exception ex)
        {
            // ignored
        }

        // Only properties of type string, int, bool, double and DateTimeOffset become fields,
        // mapped to String, Int64, Boolean, Double and DateTimeOffset; any other property type is
        // left out of the index. For a T with a string Title and an int Count, the index gets
        // Collection and Title as String, Count as Int64, and id as the key. The SimpleField and
        // SearchableField attributes on SearchBase are not read here.
        var properties = typeof(T).GetProperties();
        List<SearchField> searchFields = properties
            .Where(property => property.PropertyType == typeof(string) && property.Name != nameof(SearchBase.id))
            .Select(property => property.Name)
            .ToList()
            .Select((prop) => new SearchField(prop, SearchFieldDataType.String))
            .ToList();
        SimpleField key = new(nameof(SearchBase.id), SearchFieldDataType.String) { IsKey = true };
        
        List<string> intNames = properties
            .Where(property => property.PropertyType == typeof(int))
            .Select(property => property.Name)
            .ToList();
        searchFields.AddRange(intNames
            .Select((prop) => new SearchField(prop, SearchFieldDataType.Int64))
            .ToList());
        
        List<string> boolNames = properties
            .Where(property => property.PropertyType == typeof(bool))
            .Select(property => property.Name)
            .ToList();
        searchFields.AddRange(boolNames
            .Select((prop) => new SearchField(prop, SearchFieldDataType.Boolean))
            .ToList());

        List<string> doubleNames = properties
            .Where(property => property.PropertyType == typeof(double))
            .Select(property => property.Name)
            .ToList();
        searchFields.AddRange(doubleNames
            .Select((prop) => new SearchField(prop, SearchFieldDataType.Double))
            .ToList());

        List<string> dateTimeOffsetNames = properties
            .Where(property => property.PropertyType == typeof(DateTimeOffset))
            .Select(property => property.Name)
            .ToList();
        searchFields.AddRange(dateTimeOffsetNames
            .Select((prop) => new SearchField(prop, SearchFieldDataType.DateTimeOffset))
            .ToList());
        
        // The key field is SearchBase's id, which every document carries; it is left out of the
        // plain string fields above so that it is not named twice.
        searchFields.Add(key);
        
        SearchIndex searchIndex = new(_indexName, searchFields);
        await _clientAdmin.CreateIndexAsync(searchIndex);
        if (_clientSearch == null)
        {
            _clientSearch = new SearchClient(_serviceEndpoint, _indexName, _credential);
        }

        return true;
    }

    public async Task<Response> DeleteIndex()
    {
        // The current definition is fetched first, so a missing index makes this throw before any
        // delete request is sent.
        SearchIndex index = (await _clientAdmin.GetIndexAsync(_indexName)).Value;
        return await _clientAdmin.DeleteIndexAsync(index);
    }

    public async Task AddSuggester(string suggesterName, List<string> fieldNames)
    {
        SearchSuggester suggester = new(suggesterName, fieldNames);
        // The whole index definition is read, the suggester is appended, and the full definition
        // is written back.
        var index = await _clientAdmin.GetIndexAsync(_indexName);
        index.Value.Suggesters.Add(suggester);
        await _clientAdmin.CreateOrUpdateIndexAsync(index);
    }

    public async Task<List<Response<IndexDocumentsResult>>> MergeOrUploadDocument(List<T> documents)
    {
        // Documents are sent in batches of at most 1000, one request per batch. For example, 2500
        // documents give batches of 1000, 1000 and 500, and three responses in that order.
        List<List<T>> content = DivideListIntoChunks(documents, 1000);
        List<Response<IndexDocumentsResult>> result = new();
        foreach (List<T> documentChunk in content)
        {
            // MergeOrUpload updates the given fields of a document whose key exists and creates
            // the document when the key is new.
            IndexDocumentsBatch<T> upload = IndexDocumentsBatch.MergeOrUpload(documentChunk);
            result.Add(await _clientSearch.IndexDocumentsAsync(upload));
        }
        return result;
    }

    public async Task<Response<IndexDocumentsResult>> DeleteDocument(List<T> documents)
    {
        return await _clientSearch.DeleteDocumentsAsync(documents);
    }
    
    /// <summary>
    /// Deletes by key: key names the key field, and values lists the key values to remove.
    /// </summary>
    public async Task<Response<IndexDocumentsResult>> DeleteDocument(string key, List<string> values)
    {
        return await _clientSearch.DeleteDocumentsAsync(key, values);
    }

    public async Task<IEnumerable<SearchResult<T>>> SearchAsync(string searchText, SearchOptions options = null)
    {
        var response = await _clientSearch.SearchAsync<T>(searchText, options);
        // The Select passes each result through unchanged, and the caller enumerates the results
        // lazily.
        return response.Value.GetResults().Select(result => result);
    }

    /// <summary>
    /// Splits elements into consecutive lists of at most chunkSize items, and the last one may be shorter.
    /// An empty input gives an empty list and no upload calls.
    /// </summary>
    private List<List<T>> DivideListIntoChunks(IReadOnlyCollection<T> elements, int chunkSize)
    {
        List<List<T>> listOfLists = new();
        for (int i = 0; i < elements.Count; i += chunkSize)
        {
            // Each pass skips the items already taken and takes the next chunkSize items.
            var chunk = elements.Skip(i).Take(chunkSize).ToList();
            listOfLists.Add(chunk);
        }
        return listOfLists;
    }
}
