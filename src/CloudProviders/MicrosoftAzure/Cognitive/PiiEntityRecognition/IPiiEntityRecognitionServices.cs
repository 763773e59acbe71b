/*
 * Declares a text check with a nullable result, categories to skip, default language en and a
 * default confidence limit of 0.5.
 */
namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.PiiEntityRecognition;

public interface IPiiEntityRecognitionServices
{
    Task<PiiEntityRecognitionResults?> CheckPersonalInformation(string text, List<string> skipEntityCategories, string language = "en", double limitConfidenceScore = 0.5);
}
