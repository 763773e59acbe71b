/*
 * Plain settings bag naming the application, the logger, an address with its access key, the log
 * server address and the tenant.
 */
using System;

namespace LORVELOR.Guru.Framework.Base.MelreLix.Genyus.Logger
{
    public class LogOptions
    {
        public string Application { get; set; }
        public string Logger { get; set; }
        public string Address { get; set; }
        public string AddressAccessKey { get; set; }
        public string LogServerAddress { get; set; }
        public Guid Tenant { get; set; }
    }
}
