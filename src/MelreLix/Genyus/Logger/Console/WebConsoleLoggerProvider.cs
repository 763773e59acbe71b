/*
 * Creates a new WebConsoleLogger for each category, all sharing the provider's SignalR service.
 */
using Microsoft.Extensions.Logging;

namespace LORVELOR.Guru.Framework.Base.MelreLix.Genyus.Logger.Console
{
    public class WebConsoleLoggerProvider : ILoggerProvider
    {
        private CloudProviders.MicrosoftAzure.SignalR.ISignalRServices _signalRConnector;

        public WebConsoleLoggerProvider(CloudProviders.MicrosoftAzure.SignalR.ISignalRServices signalRConnector)
        {
            _signalRConnector = signalRConnector;
        }

        public void Dispose()
        {
            // Loggers already created keep their own reference, while loggers created after
            // Dispose receive null.
            _signalRConnector = null;
        }

        public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName)
        {
            return new WebConsoleLogger(_signalRConnector);
        }
    }

}
