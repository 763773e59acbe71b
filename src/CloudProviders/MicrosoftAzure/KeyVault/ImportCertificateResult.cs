/*
 * Reports one certificate import: whether it succeeded, the vault name used, the validity window,
 * and the error message when it failed.
 */
using System;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.KeyVault
{
    public class ImportCertificateResult
    {
        public bool Success { get; set; }
        public string Name { get; set; }
        public DateTime Expires { get; internal set; }
        public DateTime NotBefore { get; internal set; }
        public string Error { get; internal set; }
    }
}
