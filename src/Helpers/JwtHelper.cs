/*
 * Parses JWTs, reads their claims, and creates RS256-signed JWTs. DecodeJwt only parses the
 * compact token and does not check its signature or lifetime; GetJwtClaimValue builds on it.
 * SignSecureToken uses RsaCryptoHelper to turn a password-protected PEM private key into a signing
 * key.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using Org.BouncyCastle.Security;

namespace LORVELOR.Guru.Framework.Base.Helpers;

public static class JwtHelper
{
    public static SecurityToken DecodeJwt(string jwt)
    {
        var handler = new JwtSecurityTokenHandler();
        // ReadToken only parses the text, and it throws if the text is not a well-formed token.
        var token = handler.ReadToken(jwt);
        return token;
    }

    public static string GetJwtClaimValue(string jwt, string claimType)
    {
        try
        {
            var token = DecodeJwt(jwt) as JwtSecurityToken;
            // Returns the value of the first claim of that type. A missing claim, a null result
            // from the cast, or any parse error gives "".
            return token?.Claims.FirstOrDefault(claim => claim.Type == claimType)?.Value ?? "";
        }
        catch
        {
            return "";
        }
    }

    public static string SignSecureToken(string issuer, string audience, IEnumerable<Claim> claims, TimeSpan expiration,
        string encryptedPrivateKey, string password, int keySize)
    {
        var expiresDate = DateTime.Now.Add(expiration);

        using var rsaCryptoService = new RSACryptoServiceProvider(keySize);
        var tokenHandler = new JwtSecurityTokenHandler();
        // The PEM is decrypted with the password, and the BouncyCastle CRT key parameters are
        // converted to .NET RSAParameters.
        var asymmKey = RsaCryptoHelper.DecodePrivateKey(encryptedPrivateKey, password);
        var securityKey =
            new RsaSecurityKey(
                DotNetUtilities.ToRSAParameters(asymmKey.Private as Org.BouncyCastle.Crypto.Parameters
                    .RsaPrivateCrtKeyParameters));
        var signingCredentials = new SigningCredentials(securityKey, SecurityAlgorithms.RsaSha256);
        // No not-before time is set, and the expiry is local time now plus expiration.
        var jwtSecurityToken = new JwtSecurityToken(issuer, audience, claims, null, expiresDate, signingCredentials);

        return tokenHandler.WriteToken(jwtSecurityToken);
    }
}
