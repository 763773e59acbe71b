/*
 * Declares one call from audio bytes to a string; the model defaults to whisper-1.
 */
namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.Whisper;

public interface IOpenAiWhisperServices
{
    Task<string> TranscribeAudioAsync(byte[] audioData, string model = "whisper-1");
}
