/*
 * Carries a received package body as text and as bytes, plus the response headers by name.
 */
namespace LORVELOR.Guru.Framework.Base.MelreLix.DataBridge
{
    public class DxBContentResponse
    {
        public string ContentString { get; set; }
        public byte[] ContentByteArray { get; set; }
        public Dictionary<string, List<string>> Metadata { get; set; }
    }
}
