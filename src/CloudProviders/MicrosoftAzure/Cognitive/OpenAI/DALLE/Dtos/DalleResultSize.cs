/*
 * Image size choices passed to IOpenAiDalleServices.CreateImage.
 */
namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.DALLE.Dtos;

public enum DalleResultSize
{
    Size256,
    Size515,
    Size1024
}
