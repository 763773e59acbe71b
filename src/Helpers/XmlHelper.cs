/*
 * Static helpers for XML work: a Base64 digest of a string, a Base64 RSA-SHA1 signature of a
 * string, indenting XML text, escaping the five XML special characters, and converting XML bytes
 * to JSON bytes. The methods share no state.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using LORVELOR.Guru.Framework.Base.Extensions;

namespace LORVELOR.Guru.Framework.Base.Helpers;

public class XmlHelper
{
    public static string CreateDigest(string hashName, string sourceData)
    {
        if (hashName == null)
        {
            throw new ArgumentNullException(nameof(hashName));
        }

        var sourceBytes = sourceData.GetAsByteArray();
        // The hash algorithm is looked up by name, such as "SHA256".
        var miDigest = HashAlgorithm.Create(hashName);
        var hash = miDigest.ComputeHash(sourceBytes);
        return Convert.ToBase64String(hash);
    }

    public static string CreateSign(string sourceData, X509Certificate2 certificate)
    {
        var sourceBytes = sourceData.GetAsByteArray();
        using var rsa = certificate.GetRSAPrivateKey();
        // SHA-1 with PKCS#1 v1.5 padding needs the certificate to carry an RSA private key, which
        // the null-forgiving operator assumes is present.
        var signature = rsa!.SignData(sourceBytes, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);

        return Convert.ToBase64String(signature);
    }

    public static string Pretty(string xml)
    {
        try
        {
            var result = "";

            var mStream = new MemoryStream();
            var writer = new XmlTextWriter(mStream, Encoding.Unicode);
            var document = new XmlDocument();
            // A null resolver stops external entities and DTDs from being fetched during loading.
            document.XmlResolver = null;

            try
            {
                // Byte-order-mark and zero-width characters are removed before parsing. Malformed
                // XML is caught below and gives "", while any other failure returns the input
                // unchanged.
                document.LoadXml(xml.Replace("ï»¿", "").Replace("\uFEFF", "").Replace("\u200B", ""));

                writer.Formatting = System.Xml.Formatting.Indented;

                document.WriteContentTo(writer);
                writer.Flush();
                mStream.Flush();

                // Have to rewind the MemoryStream in order to read
                // its contents.
                mStream.Position = 0;

                // Read MemoryStream contents into a StreamReader.
                var sReader = new StreamReader(mStream);

                // Extract the text from the StreamReader.
                result = sReader.ReadToEnd();
            }
            catch (XmlException)
            {
            }

            mStream.Close();
            writer.Close();

            return result;
        }
        catch (Exception)
        {
            return xml;
        }
    }

    public static string? EscapeXml(string? toScape)
    {
        var returnString = toScape;

        if (string.IsNullOrEmpty(returnString))
        {
            return returnString;
        }

        // The & must be replaced first, or the ampersands in the entities added below would be
        // escaped again. For example, a<b becomes a&lt;b, not a&amp;lt;b.
        returnString = returnString.Replace("&", "&amp;");
        returnString = returnString.Replace("'", "&apos;");
        returnString = returnString.Replace("\"", "&quot;");
        returnString = returnString.Replace(">", "&gt;");
        returnString = returnString.Replace("<", "&lt;");

        return returnString;
    }

    public static byte[]? GetJsonBytes(byte[] xmlUploadedDocumentBytes)
    {
        try
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // The input bytes are read as UTF-8, and the JSON is returned as UTF-8 bytes. Any
            // parse or conversion error gives null.
            xmlDoc.LoadXml(Encoding.UTF8.GetString(xmlUploadedDocumentBytes));
            var jsonCiusDocStr = JsonConvert.SerializeXmlNode(xmlDoc);
            using var ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonCiusDocStr));

            return ms.ToArray();
        }
        catch (Exception)
        {
            return null;
        }
    }
}
