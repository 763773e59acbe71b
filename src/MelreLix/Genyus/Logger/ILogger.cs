/*
 * Declares asynchronous logging at six levels: trace, debug, info, warning, error and critical.
 * Each call takes a message, optional string key-value application data and an optional Guid id.
 * Only LogError also takes an Exception, placed before the optional arguments so that it is
 * required.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LORVELOR.Guru.Framework.Base.MelreLix.Genyus.Logger
{
    public interface ILogger
    {
        Task LogTrace(string message, Dictionary<string, string>? applicationData = null, Guid? id = null);
        Task LogWarning(string message, Dictionary<string, string>? applicationData = null, Guid? id = null);
        Task LogCritical(string message, Dictionary<string, string>? applicationData = null, Guid? id = null);
        Task LogInfo(string message, Dictionary<string, string>? applicationData = null, Guid? id = null);
        Task LogDebug(string message, Dictionary<string, string>? applicationData = null, Guid? id = null);
        Task LogError(string message, Exception exception, Dictionary<string, string>? applicationData = null, Guid? id = null);
    }
}
