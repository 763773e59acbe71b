/*
 * Declares sending any value, which yields a Guid, and receiving by that Guid as packageId.
 */
namespace LORVELOR.Guru.Framework.Base.MelreLix.DataBridge
{
    public interface IGuruBridgeConnector
    {
        Task<Guid> Send<T>(T data, DxBSendEndpointParam param);
        Task<DxBContentResponse> Receive(Guid packageId, DxBReceiveEndpointParam param);
    }
}
