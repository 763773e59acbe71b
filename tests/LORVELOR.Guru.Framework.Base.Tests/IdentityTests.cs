/*
 * Calls the Active Directory, Azure DevOps and Key Vault service classes against the endpoints in
 * StandIns.Configuration and checks both results and failure replies. Each test first takes one
 * service through a create or fetch, then through the cases that must fail. DevOps writes to a
 * unique repository and Key Vault to a fresh Guid name, so reruns start clean.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Azure;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.ActiveDirectory;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.AzureDevops;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.KeyVault;
using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.Tests;

public class IdentityTests
{
    private static readonly IConfiguration Configuration = StandIns.Configuration;

    [Fact]
    public async Task ActiveDirectory_TokenFromCodeThenUserData()
    {
        IActiveDirectoryServices directory = new ActiveDirectoryServices(Configuration);
        // A callback code is traded for an access token, which then fetches the user's profile
        // from the configured MeUrl.
        var token = await directory.GetAccessTokenFromCallbackCode("ana.lopez");

        var me = await directory.GetMeUserData(token, Configuration["MeUrl"]);
        Assert.Equal(("Ana Lopez", "Ana", "Lopez", "ana.lopez@example.com"), (me.DisplayName, me.Name, me.LastName, me.Email));
        // Naming a different configuration value as the client secret makes the exchange fail with
        // null rather than an exception; an invalid token likewise yields null user data.
        Assert.Null(await directory.GetAccessTokenFromCallbackCode("ana.lopez", clientSecretConfigName: "ClientId"));
        Assert.Null(await directory.GetMeUserData("not-a-token", Configuration["MeUrl"]));

        var other = await directory.GetAccessTokenFromCallbackCode("luis.perez");
        // Two hundred concurrent calls alternate between two tokens, even indexes using the first;
        // each name must match its own token, so no call may pick up another's state.
        var names = await Task.WhenAll(Enumerable.Range(0, 200).Select(i => Task.Run(async () => (await directory.GetMeUserData(i % 2 == 0 ? token : other, Configuration["MeUrl"])).Name)));
        Assert.Equal(Enumerable.Range(0, 200).Select(i => i % 2 == 0 ? "Ana" : "Luis"), names);
    }

    [Fact]
    public async Task DevOps_CreatesFileAndReportsFailures()
    {
        IAzureDevopsServices devops = new AzureDevopsServices();
        // The placeholders in FileContentReplaceValues are substituted before upload, as the text
        // fetched back shows.
        var file = new DevopsNewFile
        {
            Organization = "guru", Project = "framework", Repository = StandIns.Unique("repo"), Branch = "main",
            AccessToken = Configuration["DevOps:AccessToken"], Comment = "Add readme", FilePath = "/docs/readme.md",
            FileContent = "Hello {name} from {team}", FileContentReplaceValues = new() { { "{name}", "Ana" }, { "{team}", "Guru" } }
        };

        Assert.Equal((true, "OK"), (await devops.CreateFile(file)).ToValueTuple());
        using var http = new HttpClient();
        // Basic auth with an empty user name and the token as password reads the file back without
        // going through the service being tested.
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(":" + file.AccessToken)));
        Assert.Equal("Hello Ana from Guru", await http.GetStringAsync($"https://dev.azure.com/guru/framework/_apis/git/repositories/{file.Repository}/items?path=/docs/readme.md"));

        var again = await devops.CreateFile(file);
        Assert.False(again.Item1);
        // A second create of the same path fails with "already exists", while a missing branch and
        // a wrong token both give the same generic message.
        Assert.Contains("already exists", again.Item2);
        file.Branch = "missing";
        Assert.Equal((false, "Check parameters, unable to connect."), (await devops.CreateFile(file)).ToValueTuple());
        file.AccessToken = "wrong";
        Assert.Equal((false, "Check parameters, unable to connect."), (await devops.CreateFile(file)).ToValueTuple());
    }

    [Fact]
    public void KeyVault_ImportGetAndDeleteCertificate()
    {
        IKeyVaultCertificateService vault = new KeyVaultCertificateService(Configuration);
        using var rsa = RSA.Create(2048);
        var now = DateTimeOffset.Now;
        using var certificate = new CertificateRequest("CN=guru", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(now.AddDays(-1), now.AddDays(30));
        var id = Guid.NewGuid();

        // A PFX export carries the private key; import reports success, the certificate's validity
        // window and the Guid as its name.
        var imported = vault.ImportCertificate(certificate.Export(X509ContentType.Pfx, ""), id);
        Assert.True(imported.Success, imported.Error);
        Assert.Equal((certificate.NotBefore, certificate.NotAfter, id.ToString()), (imported.NotBefore, imported.Expires, imported.Name));
        Assert.Equal(certificate.RawData, vault.GetCertificate(id).GetEncoded());

        vault.DeleteCertificate(id);
        // Once deleted, fetching throws RequestFailedException with status 404.
        Assert.Equal(404, Assert.Throws<RequestFailedException>(() => vault.GetCertificate(id)).Status);
        // A bare certificate export has no private key, so its import reports failure.
        var withoutKey = vault.ImportCertificate(certificate.Export(X509ContentType.Cert), Guid.NewGuid());
        Assert.False(withoutKey.Success);
    }
}
