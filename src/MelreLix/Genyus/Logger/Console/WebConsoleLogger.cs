/*
 * Logger that turns each log call into a small JSON object and pushes it through a SignalR service
 * as a "WriteToConsole" message. It accepts every level. Any failure while building or sending the
 * message is swallowed, so logging never throws to the caller.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace LORVELOR.Guru.Framework.Base.MelreLix.Genyus.Logger.Console
{
    public class WebConsoleLogger : Microsoft.Extensions.Logging.ILogger
    {
        private readonly CloudProviders.MicrosoftAzure.SignalR.ISignalRServices _signalRConnector;

        public WebConsoleLogger(CloudProviders.MicrosoftAzure.SignalR.ISignalRServices signalRConnector)
        {
            _signalRConnector = signalRConnector;
        }

        public void Log<TState>(
           LogLevel logLevel,
           EventId eventId,
           TState state,
           Exception exception,
           Func<TState, Exception, string> formatter
       )
        {
            try
            {
                var applicationName = "";


                // ExpandEnvironmentVariables leaves the token of an unset variable as it is. The
                // literal "%WEBSITE_SITE_NAME%" therefore means the variable is not set, and the
                // process's domain name is used instead.
                applicationName = Environment.ExpandEnvironmentVariables("%WEBSITE_SITE_NAME%");

                if (string.IsNullOrEmpty(applicationName) || applicationName == "%WEBSITE_SITE_NAME%")
                {
                    applicationName = AppDomain.CurrentDomain.FriendlyName;
                }

                // ExpandoObject serializes as a plain object with EventId, EventName, AppName,
                // Level and Message properties, for example Level "Warning".
                dynamic messageObj = new System.Dynamic.ExpandoObject();
                messageObj.EventId = eventId.Id;
                messageObj.EventName = eventId.Name;
                messageObj.AppName = applicationName;
                messageObj.Level = Enum.GetName(typeof(LogLevel), logLevel);
                messageObj.Message = state.ToString();

                _signalRConnector.SendMessage("WriteToConsole", JsonConvert.SerializeObject(messageObj));
            }
            catch (Exception)
            {
            }
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return true;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }
    }
}
