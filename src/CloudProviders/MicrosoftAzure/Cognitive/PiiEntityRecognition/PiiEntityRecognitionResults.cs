/*
 * Holds one analysed document from the PII recognition service: the redacted text and the entities
 * found, each with its position and confidence.
 */
namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.PiiEntityRecognition;

public class PiiEntityRecognitionResults
{
    public string RedactedText { get; set; } = string.Empty;
    public List<Entity> Entities { get; set; } = new();
}

public class Entity
{
    public string Text { get; set; }
    public string Category { get; set; }
    public int Offset { get; set; }
    public int Length { get; set; }
    public double ConfidenceScore { get; set; }
}
