/*
 * Chooses whether an image result comes as a URL or as a Base64 file.
 */
namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.DALLE.Dtos;

public enum DalleResultFormat
{
    Url,
    Base64File
}
