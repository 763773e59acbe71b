/*
 * Decrypts a password-protected PEM RSA private key with BouncyCastle and returns it paired with
 * its public key.
 */
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;

namespace LORVELOR.Guru.Framework.Base.Helpers;

/// <summary>
///     More info
///     https://stackoverflow.com/a/10327627
/// </summary>
public static class RsaCryptoHelper
{
    public static AsymmetricCipherKeyPair DecodePrivateKey(string encryptedPrivateKey, string password)
    {
        using TextReader reader = new StringReader(encryptedPrivateKey);
        var pemReader = new PemReader(reader, new PasswordFinder(password));
        // The cast throws if the PEM does not hold an RSA private key. The public half is rebuilt
        // from the modulus and public exponent.
        var keyParam = (RsaPrivateCrtKeyParameters)pemReader.ReadObject();
        var pubParam = new RsaKeyParameters(false, keyParam.Modulus, keyParam.PublicExponent);
        return new AsymmetricCipherKeyPair(pubParam, keyParam);
    }
}
