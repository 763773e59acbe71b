/*
 * Contract for exchanging a callback code for an access token and fetching the matching user's
 * profile.
 */
namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.ActiveDirectory;

public interface IActiveDirectoryServices
{
    Task<string> GetAccessTokenFromCallbackCode(string code, string clientIdConfigName = "ClientId", string clientSecretConfigName = "ClientSecret");
    Task<UserDataResponse> GetMeUserData(string accessToken, string meUrl);
}
