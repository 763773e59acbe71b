/*
 * Declares Key Vault certificate handling: a CertificateClient built with no arguments or from an
 * explicit tenant, client, secret and URL, and import, fetch and delete keyed by Guid, with fetch
 * returning a BouncyCastle X509Certificate.
 */
using System;
using Azure.Security.KeyVault.Certificates;
using Org.BouncyCastle.X509;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.KeyVault
{
    public interface IKeyVaultCertificateService
    {
        CertificateClient GetClient();
        CertificateClient GetClient(string tenantId, string clientId, string secret, string url);
        ImportCertificateResult ImportCertificate(byte[] content, Guid Id);
        X509Certificate GetCertificate(Guid Id);
        void DeleteCertificate(Guid Id);
    }
}
