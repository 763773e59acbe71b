using Org.BouncyCastle.OpenSsl;

namespace LORVELOR.Guru.Framework.Base.Helpers;

/// <summary>
/// Hands the PEM password to BouncyCastle's PemReader.
/// </summary>
public class PasswordFinder : IPasswordFinder
{
    private readonly string _password;

    public PasswordFinder(string password)
    {
        _password = password;
    }

    public char[] GetPassword()
    {
        return _password.ToCharArray();
    }
}
