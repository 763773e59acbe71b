/*
 * Request header values for sending a package, including the destination address.
 */
namespace LORVELOR.Guru.Framework.Base.MelreLix.DataBridge
{
    public class DxBSendEndpointParam
    {
        public string AccessKey { get; set; }
        public Guid Tenant { get; set; }
        public string Address { get; set; }
        public string AddressTo { get; set; }
        public Dictionary<string,string> OtherHeaders { get; set; }
        
        public DxBSendEndpointParam()
        {
            // Starts empty so that Send can iterate it without a null check.
            OtherHeaders = new Dictionary<string, string>();
        }
        
    }
}
