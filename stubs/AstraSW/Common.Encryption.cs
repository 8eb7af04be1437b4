// Stand-in for the absent vendor framework: symmetric encryption of text with a caller-supplied algorithm.
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AstraSW.Common.Encryption
{
    public static class Helper
    {
        public static byte[] Encrypt(string value, SymmetricAlgorithm algorithm, Encoding encoding)
        {
            var plain = encoding.GetBytes(value);
            using (var encryptor = algorithm.CreateEncryptor())
            using (var output = new MemoryStream())
            {
                using (var crypto = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
                {
                    crypto.Write(plain, 0, plain.Length);
                }
                return output.ToArray();
            }
        }

        public static string Decrypt(byte[] value, SymmetricAlgorithm algorithm, Encoding encoding)
        {
            using (var decryptor = algorithm.CreateDecryptor())
            using (var input = new MemoryStream(value))
            using (var crypto = new CryptoStream(input, decryptor, CryptoStreamMode.Read))
            using (var reader = new StreamReader(crypto, encoding))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
