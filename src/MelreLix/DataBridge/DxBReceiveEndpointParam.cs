/*
 * Values sent as request headers when downloading a package by id.
 */
namespace LORVELOR.Guru.Framework.Base.MelreLix.DataBridge
{
    public class DxBReceiveEndpointParam
    {
        public string AccessKey { get; set; }
        public Guid Tenant { get; set; }
        public string Address { get; set; }
    }
}
