/*
 * Declares Azure AI Search calls for documents derived from SearchBase: index creation and
 * deletion, suggesters, merge-or-upload, delete and search. MergeOrUploadDocument returns a list
 * of responses, while each DeleteDocument overload returns one; the second overload takes a key
 * and a list of values instead of documents.
 */
using Azure;
using Azure.Search.Documents;
using Azure.Search.Documents.Models;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search;

public interface ISearchService<T> where T : SearchBase
{
    Task<bool> CreateIndexIfNotExists();
    Task<Response> DeleteIndex();
    Task AddSuggester(string suggesterName, List<string> fieldNames);
    Task<List<Response<IndexDocumentsResult>>> MergeOrUploadDocument(List<T> documents);
    Task<Response<IndexDocumentsResult>> DeleteDocument(List<T> documents);
    Task<Response<IndexDocumentsResult>> DeleteDocument(string key, List<string> values);
    Task<IEnumerable<SearchResult<T>>> SearchAsync(string searchText, SearchOptions options = null);
}
