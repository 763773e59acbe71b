/*
 * Builds structured log records at six severity levels and sends each one through the bridge
 * connector to the log server named in the options. Each public Log method supplies an id when
 * none is given, builds an anonymous record through CreateLogObject or CreateErrorLogObject, and
 * passes it to PostLog. Every record carries the logger name from the options and an ApplicationId
 * entry read once from configuration in the constructor. A failed send is caught in PostLog and
 * reported only on the console.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using LORVELOR.Guru.Framework.Base.MelreLix.DataBridge;

namespace LORVELOR.Guru.Framework.Base.MelreLix.Genyus.Logger
{
    public class Logger : ILogger
    {
        private readonly string _logger;

        private readonly IGuruBridgeConnector _guruBridgeConnector;

        private readonly LogOptions _options;

        private readonly Guid _applicationId;

        public Logger(LogOptions options, IGuruBridgeConnector guruBridgeConnector, IConfiguration configuration)
        {
            _options = options;
            _guruBridgeConnector = guruBridgeConnector;
            _logger = options.Logger;

            try
            {
                // Guid.Parse throws on a missing or malformed value, and the catch then falls back
                // to Guid.Empty so construction still succeeds.
                _applicationId = Guid.Parse(configuration["Application:Id"]!);
            }
            catch (Exception)
            {
                _applicationId = Guid.Empty;
            }
            
        }

        public async Task LogTrace(string message, Dictionary<string, string>? applicationData = null, Guid? id = null)
        {
            // A call without an id gets a fresh Guid, so separate calls share an id only when the
            // caller passes the same one.
            id = id ?? Guid.NewGuid();
            var log = CreateLogObject(message, id, applicationData, "Trace");
            await PostLog(log);
        }

        public async Task LogWarning(string message, Dictionary<string, string>? applicationData = null, Guid? id = null)
        {
            id = id ?? Guid.NewGuid();
            var log = CreateLogObject(message, id, applicationData, "Warning");
            await PostLog(log);
        }

        public async Task LogCritical(string message, Dictionary<string, string>? applicationData = null, Guid? id = null)
        {
            id = id ?? Guid.NewGuid();
            var log = CreateLogObject(message, id, applicationData, "Critical");
            await PostLog(log);
        }

        public async Task LogInfo(string message, Dictionary<string, string>? applicationData = null, Guid? id = null)
        {
            id = id ?? Guid.NewGuid();
            var log = CreateLogObject(message, id, applicationData, "Info");
            await PostLog(log);
        }

        public async Task LogDebug(string message, Dictionary<string, string>? applicationData = null, Guid? id = null)
        {
            id = id ?? Guid.NewGuid();
            var log = CreateLogObject(message, id, applicationData, "Debug");
            await PostLog(log);
        }

        public async Task LogError(string message, Exception exception, Dictionary<string, string>? applicationData = null, Guid? id = null)
        {
            id = id ?? Guid.NewGuid();
            var log = CreateErrorLogObject(message, id, exception, applicationData);
            await PostLog(log);
        }

        private dynamic CreateLogObject(string message, Guid? id, Dictionary<string, string>? applicationData, string level)
        {
            // Maps the level name to its number, for example "Warning" to 3; any unknown name
            // falls through to 0, the same value as Trace.
            var imLevel = level switch
            {
                "Trace" => 0,
                "Debug" => 1,
                "Info" => 2,
                "Warning" => 3,
                "Error" => 4,
                "Critical" => 5,
                _ => 0,
            };
            
            // A null dictionary is replaced by a new one that already holds ApplicationId.
            if (applicationData == null)
            {
                applicationData = new Dictionary<string, string> { { "ApplicationId", _applicationId.ToString() } };
            }
        
            // TryAdd keeps an ApplicationId the caller already set, and it writes into the
            // caller's own dictionary, so that dictionary holds the key after the call.
            applicationData.TryAdd("ApplicationId", _applicationId.ToString());
            // The anonymous object is returned as dynamic so that PostLog can read log.Message at
            // run time.
            return new
            {
                Id = id,
                Logger = _logger,
                Message = message,
                ApplicationData = applicationData,
                Level = imLevel
            };
        }

        private dynamic CreateErrorLogObject(string message, Guid? id, Exception exception, Dictionary<string, string>? applicationData)
        {
            if (applicationData == null)
            {
                applicationData = new Dictionary<string, string> { { "ApplicationId", _applicationId.ToString() } };
            }
            
            applicationData.TryAdd("ApplicationId", _applicationId.ToString());
            // Level is fixed at 4, the same number the level map gives to "Error".
            return new
            {
                Id = id,
                Logger = _logger,
                Exception = GetException(exception),
                Message = message,
                ApplicationData = applicationData,
                Level = 4
            };
        }

        private async Task PostLog(dynamic log)
        {
            try
            {
                // All connection details come from LogOptions, and the message is repeated as a
                // Description header beside the body.
                await _guruBridgeConnector.Send(log,
                    new DxBSendEndpointParam
                    {
                        Address = _options.Address,
                        Tenant = _options.Tenant,
                        AccessKey = _options.AddressAccessKey,
                        AddressTo = _options.LogServerAddress,
                        OtherHeaders = new Dictionary<string, string>{{"Description", log.Message}}
                    });
            }
            catch (Exception)
            {
                // The exception is discarded here, so the record is lost and the caller's await
                // completes normally.
                System.Console.WriteLine("Error saving logs with guru-bridge");
            }
        }

        private string GetException(Exception ex)
        {
            // The text starts with the outer exception's message and stack trace. For example, an
            // exception with one inner exception adds two lines labelled "Inner Exception 1".
            string result = $"Message: {ex.Message}\nStackTrace: {ex.StackTrace}\n";

            Exception innerException = ex.InnerException;
            int level = 1;

            // Follows the InnerException chain until it reaches null, numbering each level from 1.
            while (innerException != null)
            {
                result += $"Inner Exception {level}: {innerException.Message}\n";
                result += $"Inner Exception {level} StackTrace: {innerException.StackTrace}\n";

                innerException = innerException.InnerException;
                level++;
            }

            return result;
        }
    }
}
