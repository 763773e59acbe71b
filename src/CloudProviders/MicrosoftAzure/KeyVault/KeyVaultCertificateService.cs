/*
 * Imports, fetches and deletes Key Vault certificates named after a Guid, through a certificate
 * client created lazily on first use with client-secret credentials. Both GetClient overloads fill
 * the same cached field, so whichever runs first fixes the vault and credentials for the
 * instance's lifetime. ImportCertificate reads a certificate bundle, keeps the first certificate
 * that has a private key, re-exports it as PFX and uploads it, turning any exception into a failed
 * result instead of letting it escape.
 */
using System;
using System.Linq;
using Azure.Identity;
using Azure.Security.KeyVault.Certificates;
using Microsoft.Extensions.Configuration;
using Org.BouncyCastle.X509;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using X509Certificate2Collection = System.Security.Cryptography.X509Certificates.X509Certificate2Collection;
using X509ContentType = System.Security.Cryptography.X509Certificates.X509ContentType;
using X509KeyStorageFlags = System.Security.Cryptography.X509Certificates.X509KeyStorageFlags;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.KeyVault
{
    public class KeyVaultCertificateService: IKeyVaultCertificateService
    {
        private CertificateClient _client;
        private readonly IConfiguration _configuration;

        public KeyVaultCertificateService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// The four settings are read on every call, but they only take effect the first time; once
        /// _client is set, later calls return it and ignore configuration.
        /// </summary>
        public CertificateClient GetClient()
        {
            var tenantId = _configuration["AZURE_TENANT_ID"];
            var clientId = _configuration["AZURE_CLIENT_ID"];
            var secret = _configuration["AZURE_CLIENT_SECRET"];
            var url = _configuration["KeyVaultUrl"];
            
            _client ??= new CertificateClient(new Uri(url), new ClientSecretCredential(tenantId, clientId, secret));

            return _client;
        }

        /// <summary>
        /// If a client already exists, these arguments are ignored and the cached client is
        /// returned.
        /// </summary>
        public CertificateClient GetClient(string tenantId, string clientId, string secret, string url)
        {
            _client ??= new CertificateClient(new Uri(url), new ClientSecretCredential(tenantId, clientId, secret));

            return _client;
        }

        public ImportCertificateResult ImportCertificate(byte[] content, Guid Id)
        {
            var name = Id.ToString();
            var result = new ImportCertificateResult
            {
                Success = true, Name = name
            };
            var collection = new X509Certificate2Collection();
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new Exception("Parameter name can't be null or empty");
                }
                
                // The content is read with an empty password; its keys are not kept in any key
                // store, and the certificates are disposed once the import is done.
                collection.Import(content, string.Empty, X509KeyStorageFlags.Exportable);

                // When no certificate carries a private key this is null and the Export below
                // throws; the catch then turns that into Success false with the exception message.
                var firstPrivateKey = collection.Cast<X509Certificate2>().FirstOrDefault(s => s.HasPrivateKey);

                // Only the chosen certificate and its key go to the vault, repackaged as PFX with
                // an empty password.
                var pkcs12Content = firstPrivateKey.Export(X509ContentType.Pfx, string.Empty);

                // Blocks the calling thread until the upload finishes, so an upload failure
                // reaches the catch block below.
                this.GetClient().ImportCertificateAsync(new ImportCertificateOptions(name ?? "", pkcs12Content)).GetAwaiter().GetResult();

                // Expires and NotBefore are set only after the upload succeeds; on failure they
                // keep their default values.
                result.Expires = firstPrivateKey.NotAfter;
                result.NotBefore = firstPrivateKey.NotBefore;

            }
            catch (Exception e)
            {
                result.Success = false;
                result.Error = e.Message;
            }
            finally
            {
                foreach (var certificate in collection)
                {
                    certificate.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns only the public certificate (its DER bytes) as a BouncyCastle certificate; no
        /// private key comes back.
        /// </summary>
        public X509Certificate GetCertificate(Guid Id)
        {
            var certId = Id.ToString();

            var cert = this.GetClient().GetCertificate(certId);
            return new X509Certificate(cert.Value.Cer);
            
        }

        public void DeleteCertificate(Guid Id)
        {
            string certId = Id.ToString();
            // This starts the vault's delete operation and returns without waiting for it to
            // complete.
            GetClient().StartDeleteCertificate(certId);
        }
    }
}
