/*
 * Encodes a string as UTF-8 bytes through an extension method; a null string makes
 * Encoding.GetBytes throw ArgumentNullException.
 */
using System.Text;

namespace LORVELOR.Guru.Framework.Base.Extensions
{
    public static class StringExtensions
    {
        #region Methods
        public static byte[] GetAsByteArray(this string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }
        #endregion
    }
}
