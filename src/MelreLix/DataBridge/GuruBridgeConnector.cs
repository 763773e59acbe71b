/*
 * Sends objects to a bridge service over HTTP and downloads packages back from it. Send serializes
 * the value to UTF-8 JSON, posts it with identity and routing headers, and returns the package id
 * from the JSON reply. Receive fetches a package by that id. Both share one HttpClient whose base
 * address comes from configuration, and both throw on any non-success status.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.MelreLix.DataBridge
{
    public class GuruBridgeConnector : IGuruBridgeConnector
    {
        private readonly HttpClient _client;
        private Uri _apiBaseUri;
        /// <summary>
        /// Reads the base address from the configuration key given, "GuruBridgeEndpoint" by
        /// default. If the key is missing, the Uri constructor throws.
        /// </summary>
        public GuruBridgeConnector(IConfiguration configuration, string apiBaseConfigName = "GuruBridgeEndpoint")
        {
            _client = new HttpClient
            {
                BaseAddress = new Uri(configuration[apiBaseConfigName])
            };
            
            _apiBaseUri = new Uri(configuration[apiBaseConfigName]);

        }
        public async Task<Guid> Send<T>(T data, DxBSendEndpointParam param)
        {
            var bContent = new ByteArrayContent(ObjectToByteArray(data));
            bContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            
            // A path that starts with a slash replaces the base address's path. Even if the base
            // address path is /api/, the request goes to /Send/Post on that host.
            using var request = new HttpRequestMessage(HttpMethod.Post, "/Send/Post");
            request.Content = bContent;
            request.Headers.Add("AccessKey", param.AccessKey);
            request.Headers.Add("Address", param.Address);
            request.Headers.Add("Address-To", param.AddressTo);
            request.Headers.Add("Tenant",param.Tenant.ToString());
            
            foreach (var kv in param.OtherHeaders)
            {
                request.Headers.Add(kv.Key,kv.Value);
            }
            
            using var response = await _client.SendAsync(request);
            if (!response.IsSuccessStatusCode) throw new Exception($"Response Code {response.StatusCode}");
            var content = await response.Content.ReadAsStringAsync();
            var options = new JsonSerializerOptions {PropertyNameCaseInsensitive = true};
            // Property names match case-insensitively, so a reply with either packageId or
            // PackageId fills DxBSendResponse. Its Code is not returned.
            return JsonSerializer.Deserialize<DxBSendResponse>(content,options).PackageId;
        }
        
        public async Task<DxBContentResponse> Receive(Guid packageId, DxBReceiveEndpointParam param)
        {
            // Unlike Send, this request has no Address-To header. The package is looked up by the
            // id in the query string.
            using var request = new HttpRequestMessage(HttpMethod.Get, $"/Receive/Download?packageId={packageId}");
            request.Headers.Add("AccessKey", param.AccessKey);
            request.Headers.Add("Address", param.Address);
            request.Headers.Add("Tenant",param.Tenant.ToString());

            using var response = await _client.SendAsync(request);
            if (!response.IsSuccessStatusCode) throw new Exception($"Response Code {response.StatusCode}");
            
            // The body is read as text and, separately, as the bytes received, so binary payloads
            // round-trip in ContentByteArray.
            var content = await response.Content.ReadAsStringAsync();
            return new DxBContentResponse
            {
                ContentString = content,
                ContentByteArray = await response.Content.ReadAsByteArrayAsync(),
                Metadata = response.Headers.ToDictionary(h => h.Key, h => h.Value.ToList())
            };
        }
        
        #region private functions
        private byte[] ObjectToByteArray<T>(T obj)
        {
            // Serialize the object to JSON string
            var jsonString = JsonSerializer.Serialize(obj);

            // Convert the JSON string to byte array
            return Encoding.UTF8.GetBytes(jsonString);
        }
        #endregion
    }
}
