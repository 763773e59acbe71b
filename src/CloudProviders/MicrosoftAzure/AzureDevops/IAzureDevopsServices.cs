/*
 * Contract for adding one file to an Azure DevOps branch.
 */
namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.AzureDevops;

public interface IAzureDevopsServices
{
    Task<Tuple<bool, string>> CreateFile(DevopsNewFile newFileOptions);
}
