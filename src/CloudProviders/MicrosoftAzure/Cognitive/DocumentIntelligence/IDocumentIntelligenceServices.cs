/*
 * Declares one call that turns a file stream into int-keyed strings; the model defaults to
 * prebuilt-layout.
 */
namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.DocumentIntelligence;

public interface IDocumentIntelligenceServices
{
    Task<Dictionary<int, string>> GetAsPageString(Stream file, string model = "prebuilt-layout");
}
