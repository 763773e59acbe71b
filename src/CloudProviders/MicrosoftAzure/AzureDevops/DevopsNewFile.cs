/*
 * Carries the options for CreateFile: where the file goes in Azure DevOps, the access token, the
 * commit comment, the file content, and text replacements applied to the content before upload.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.Extensions.Configuration;
using System.Net.Http.Headers;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.AzureDevops;

public class DevopsNewFile
{
    public string Organization { get; set; }
    public string Project { get; set; }
    public string RepoType { get; set; }
    public string Branch { get; set; }
    public string Repository { get; set; }
    public string UserName { get; set; }
    public string AccessToken { get; set; }
    public string Comment { get; set; }
    public string FilePath { get; set; }
    public string FileName { get; set; }
    public string FileContent { get; set; }

    public Dictionary<string, string> FileContentReplaceValues { get; set; }
}
