/*
 * Checks JWT signing and reading, and the XML helpers, against results computed separately with
 * System.Security.Cryptography.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using LORVELOR.Guru.Framework.Base.Helpers;
using Microsoft.IdentityModel.Tokens;

namespace LORVELOR.Guru.Framework.Base.Tests;

public class SecurityTests
{
    [Fact]
    public void Jwt_SignWithEncryptedPemAndReadClaims()
    {
        using var rsa = RSA.Create(2048);
        var pem = rsa.ExportEncryptedPkcs8PrivateKeyPem("secret", new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000));

        // The token is signed with the password-protected PKCS#8 PEM and its matching password.
        var jwt = JwtHelper.SignSecureToken("issuer", "audience", [new Claim("user", "ana")], TimeSpan.FromMinutes(5), pem, "secret", 2048);

        Assert.Equal("ana", JwtHelper.GetJwtClaimValue(jwt, "user"));
        Assert.Equal("issuer", JwtHelper.DecodeJwt(jwt).Issuer);
        var parts = jwt.Split('.');
        // Verifying header.payload against the Base64Url signature with the same key, SHA-256 and
        // PKCS#1 padding shows the token is signed with that RSA key.
        Assert.True(rsa.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), Base64UrlEncoder.DecodeBytes(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        // A missing claim and an unparsable token both give an empty string rather than an
        // exception.
        Assert.Equal("", JwtHelper.GetJwtClaimValue(jwt, "missing"));
        Assert.Equal("", JwtHelper.GetJwtClaimValue("garbage", "user"));
        // DecodePrivateKey throws when the password is wrong.
        Assert.ThrowsAny<Exception>(() => RsaCryptoHelper.DecodePrivateKey(pem, "wrong"));
    }

    [Fact]
    public void Xml_DigestSignPrettyEscapeAndJson()
    {
        // CreateDigest returns Base64 of the named hash over the UTF-8 text; a null algorithm name
        // throws ArgumentNullException.
        Assert.Equal(Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes("<a/>"))), XmlHelper.CreateDigest("SHA256", "<a/>"));
        Assert.Throws<ArgumentNullException>(() => XmlHelper.CreateDigest(null, "<a/>"));

        using var rsa = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
        var signature = XmlHelper.CreateSign("<a/>", certificate);
        // CreateSign signs the UTF-8 text with SHA-1, PKCS#1 padding and the certificate's private
        // key, and returns Base64.
        Assert.True(certificate.GetRSAPublicKey()!.VerifyData(Encoding.UTF8.GetBytes("<a/>"), Convert.FromBase64String(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

        // Pretty drops a leading byte order mark and indents by two spaces; carriage returns are
        // stripped so the check holds on any newline style.
        Assert.Equal("<a>\n  <b>1</b>\n</a>", XmlHelper.Pretty("\uFEFF<a><b>1</b></a>").Replace("\r", ""));
        Assert.Equal("&lt;a &amp; &apos;b&apos; &quot;c&quot;&gt;", XmlHelper.EscapeXml("<a & 'b' \"c\">"));
        Assert.Null(XmlHelper.EscapeXml(null));
        // GetJsonBytes turns XML into JSON bytes, and gives null for malformed XML.
        Assert.Equal("{\"a\":{\"b\":\"1\"}}", Encoding.UTF8.GetString(XmlHelper.GetJsonBytes(Encoding.UTF8.GetBytes("<a><b>1</b></a>"))!));
        Assert.Null(XmlHelper.GetJsonBytes(Encoding.UTF8.GetBytes("<a>")));
    }
}
