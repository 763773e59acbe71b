/*
 * Declares sending a method name with either a string or an object array.
 */
using System.Threading.Tasks;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.SignalR
{
    public interface ISignalRServices
    {
        Task SendMessage(string method, string data);
        Task SendMessage(string method, object[] data);
    }
}
