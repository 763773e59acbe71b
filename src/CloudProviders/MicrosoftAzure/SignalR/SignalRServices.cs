/*
 * Sends messages to one SignalR hub over a connection built once with automatic reconnect and
 * started lazily on the first send. Each send first makes sure the connection is started, then
 * sends only if it ends up connected.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.SignalR
{
    public class SignalRServices : ISignalRServices
    {
        private readonly HubConnection _connection;

        /// <summary>
        /// A non-empty hubUrl wins; a null or empty one falls back to the configuration value under
        /// signalRHubUrlConfigName.
        /// </summary>
        public SignalRServices(IConfiguration config, string hubUrl = "", string signalRHubUrlConfigName = "SignalRHubUrl")
        {
            if (string.IsNullOrEmpty(hubUrl))
            {
                hubUrl = config[signalRHubUrlConfigName];
            }

            _connection = new HubConnectionBuilder()
                .WithUrl(hubUrl)
                .WithAutomaticReconnect()
                .Build();
        }

        private void Connect()
        {
            // Only a disconnected connection is started; one that is connecting or reconnecting is
            // left alone. Start blocks the calling thread, and concurrent callers wait for it.
            lock (_connection)
            {
                if (_connection.State ==  HubConnectionState.Disconnected)
                {
                    _connection.StartAsync().GetAwaiter().GetResult();
                }
            }
        }

        public async Task SendMessage(string method, string data)
        {
            Connect();
            // If the connection is still connecting or reconnecting, the message is not sent and
            // the task completes without error.
            if (_connection.State == HubConnectionState.Connected)
            {
                await _connection.SendCoreAsync(method, new object[]{ data });
            }
        }

        public async Task SendMessage(string method, object[] data)
        {
            Connect();
            if (_connection.State == HubConnectionState.Connected)
            {
                await _connection.SendCoreAsync(method, data);
            }
        }
    }
}
