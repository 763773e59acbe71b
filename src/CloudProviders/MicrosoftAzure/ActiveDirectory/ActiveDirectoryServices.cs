/*
 * Exchanges an OAuth authorization callback code for an access token, then reads the signed-in
 * user's profile with that token. GetAccessTokenFromCallbackCode reads the client id and secret
 * from configuration and posts a form-encoded authorization_code grant to the URL held under the
 * CalroMex-GetTokenUrl key. It returns only the access_token field of the JSON reply.
 * GetMeUserData sends that token as a bearer header to a caller-given URL and maps the JSON reply
 * onto UserDataResponse. Both methods use one HttpClient created per service instance.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.ActiveDirectory;

public class ActiveDirectoryServices: IActiveDirectoryServices
{
    private readonly IConfiguration _configuration;
    private readonly HttpClient _httpClient;

    public ActiveDirectoryServices(IConfiguration configuration)
    {
        this._configuration = configuration;
        _httpClient = new HttpClient();
    }
    /// <summary>
    /// The two name parameters are configuration keys, not credential values, so passing other
    /// names reads credentials stored under other keys.
    /// </summary>
    public async Task<string> GetAccessTokenFromCallbackCode(string code, string clientIdConfigName = "ClientId", string clientSecretConfigName = "ClientSecret")
    {
        var clientId = _configuration[clientIdConfigName];
        var clientSecret = _configuration[clientSecretConfigName];

        FormUrlEncodedContent requestBody = new([
                new KeyValuePair<string, string>("client_id", clientId),
                new KeyValuePair<string, string>("scope", ".default"),
                new KeyValuePair<string, string>("client_secret", clientSecret),
                new KeyValuePair<string, string>("grant_type", "authorization_code"),
                new KeyValuePair<string, string>("code", code)
            ]);

        var tokenResponse = await _httpClient.PostAsync(_configuration["CalroMex-GetTokenUrl"], requestBody);
        var responseBody = await tokenResponse.Content.ReadAsStringAsync();
        // Only access_token is mapped and other fields of the reply are ignored; a reply with no
        // access_token yields a null AccessToken, which is returned as is.
        var tokenData = JsonConvert.DeserializeObject<AdTokenResponse>(responseBody);
        var access_token = tokenData.AccessToken;
        return access_token;
    }


    /// <summary>
    /// Sets the bearer header on this request alone, so calls made with different tokens at the same
    /// time do not share it.
    /// </summary>
    public async Task<UserDataResponse> GetMeUserData(string accessToken, string meUrl)
    {
        using var meRequest = new HttpRequestMessage(HttpMethod.Get, meUrl);
        meRequest.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
        var meResponse = await _httpClient.SendAsync(meRequest);
        var meBody = await meResponse.Content.ReadAsStringAsync();
        var meData = JsonConvert.DeserializeObject<UserDataResponse>(meBody);
        return meData;
    }
}

public class AdTokenResponse
{
    [JsonProperty("access_token")]
    public string AccessToken { get; set; }
}

/// <summary>
/// The C# names differ from the JSON names: givenName fills Name, surname fills LastName, mail
/// fills Email and preferredLanguage fills Language.
/// </summary>
public class UserDataResponse
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("mail")]
    public string Email { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("givenName")]
    public string Name { get; set; }

    [JsonProperty("surname")]
    public string LastName { get; set; }
    [JsonProperty("preferredLanguage")]
    public string Language { get; set; }
}
