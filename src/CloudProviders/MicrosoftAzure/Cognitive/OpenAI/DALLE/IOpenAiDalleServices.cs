/*
 * Declares image creation from a prompt, taking a size, a result format and an image count, and
 * returning a single string.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.DALLE.Dtos;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.DALLE;

public interface IOpenAiDalleServices
{
    Task<string> CreateImage(string prompt, DalleResultSize size, DalleResultFormat resultFormat, int numberOfImages);
}
