/*
 * Adds one new file to a branch of an Azure DevOps repository through the REST API. CreateFile
 * fills in defaults and applies text substitutions to the content. It then looks up the branch's
 * current commit with a basic-auth personal access token and pushes a single commit that adds the
 * file. The result pairs a success flag with a message: OK on success, the service's reply body
 * when the push fails, or a fixed message when the branch lookup fails.
 */
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Text;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.AzureDevops;

public class AzureDevopsServices : IAzureDevopsServices
{
    public async Task<Tuple<bool, string>> CreateFile(DevopsNewFile newFileOptions)
    {
        // An empty repository type defaults to git, which then becomes a segment of both API URLs.
        if (string.IsNullOrEmpty(newFileOptions.RepoType))
        {
            newFileOptions.RepoType = "git";
        }
        // The options object is changed in place: RepoType, FileContentReplaceValues and
        // FileContent keep their new values after the call.
        newFileOptions.FileContentReplaceValues ??= [];
        if (newFileOptions.FileContentReplaceValues.Any())
        {
            // Each replacement works on the already-replaced text, so with {"A":"B","B":"C"} the
            // content "A" can end up as "C", depending on dictionary order.
            foreach (var replaceValue in newFileOptions.FileContentReplaceValues)
            {
                newFileOptions.FileContent = newFileOptions.FileContent.Replace(replaceValue.Key, replaceValue.Value);
            }
        }
        using var client = new HttpClient();
        // Basic auth with an empty user name: the token is prefixed with a colon before Base64
        // encoding, so a token "abc" is encoded from ":abc".
        var pat = Convert.ToBase64String(Encoding.ASCII.GetBytes(':' + newFileOptions.AccessToken));
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", pat);

        var refApiUrl = $"https://dev.azure.com/{newFileOptions.Organization}/{newFileOptions.Project}/_apis/{newFileOptions.RepoType}/repositories/{newFileOptions.Repository}/refs?filter=heads/{newFileOptions.Branch}&api-version=7.2-preview.1";
        var refResponse = await client.GetAsync(refApiUrl);

        if (refResponse.IsSuccessStatusCode)
        {
            var refContent = await refResponse.Content.ReadAsStringAsync();
            var refResult = JsonConvert.DeserializeObject<dynamic>(refContent);
            // The branch's current commit id is needed as oldObjectId so the push applies only if
            // the branch has not moved; an empty ref list means the branch lookup failed.
            if (refResult.value.Count == 0) return new Tuple<bool, string>(false, "Check parameters, unable to connect.");
            // The objectId of the first ref returned is taken as the branch head.
            var objectId = refResult.value[0].objectId.Value;

            var createFileUrl = $"https://dev.azure.com/{newFileOptions.Organization}/{newFileOptions.Project}/_apis/{newFileOptions.RepoType}/repositories/{newFileOptions.Repository}/pushes?api-version=7.2-preview.3";

            // The push names the branch ref with the looked-up commit as oldObjectId and holds one
            // commit whose only change adds FilePath with the content sent as raw text.
            var body = new
            {
                refUpdates = new[]
                {
                    new
                    {
                        name = $"refs/heads/{newFileOptions.Branch}",
                        oldObjectId = objectId
                    }
                },
                commits = new[]
                {
                    new
                    {
                        comment = newFileOptions.Comment,
                        changes = new[]
                        {
                            new
                            {
                                changeType = "add",
                                item = new
                                {
                                    path = newFileOptions.FilePath
                                },
                                newContent = new
                                {
                                    content = newFileOptions.FileContent,
                                    contentType = "rawtext"
                                }
                            }
                        }
                    }
                }
            };

            var json = JsonConvert.SerializeObject(body);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(createFileUrl, content);

            if (response.IsSuccessStatusCode)
            {
                return new Tuple<bool, string>(true, "OK");
            }
            else
            {
                // When the push fails, the reply body is returned unparsed as the message.
                var result = await response.Content.ReadAsStringAsync();
                return new Tuple<bool, string>(false, result);
            }
        }
        // Reached when the ref lookup itself returns a non-success status.
        return new Tuple<bool, string>(false, "Check parameters, unable to connect.");
    }
}
