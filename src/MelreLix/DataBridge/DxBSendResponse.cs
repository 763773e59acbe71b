/*
 * Result of a send, read from the JSON reply. Only PackageId is passed back to callers of Send.
 */
namespace LORVELOR.Guru.Framework.Base.MelreLix.DataBridge
{
    public class DxBSendResponse
    {
        public Guid PackageId { get; set; }
        
        public int Code { get; set; }
    }
}
