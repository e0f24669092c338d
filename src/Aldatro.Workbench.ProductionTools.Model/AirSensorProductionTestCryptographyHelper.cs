/*
 * Turns configuration passwords into AES cipher bytes and back. A fixed key and IV are derived
 * once, in the static initializer, from constant strings. As a result, bytes encrypted in one run
 * or on one machine decrypt in any other.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    ///   Encrypts the passwords of the production configuration with AES, so that a configuration file never holds them in plain text.
    /// </summary>
    public static class AirSensorProductionTestCryptographyHelper
    {
        /// <summary>
        /// SHA-256 yields 32 bytes, so the key is an AES-256 key. MD5 yields 16 bytes, which
        /// matches the AES block size the IV needs.
        /// </summary>
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Aldatro.Workbench.ProductionTools.AirSensorProduction.Key"));
        private static readonly byte[] IV = MD5.HashData(Encoding.UTF8.GetBytes("Aldatro.Workbench.ProductionTools.AirSensorProduction.IV"));

        public static byte[] EncryptStringToBytes_Aes(string plainText)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(Key, IV))
            using (var stream = new MemoryStream())
            {
                // The writer and CryptoStream must be disposed before ToArray. Disposal flushes
                // the final padded block, and without it the last block would be missing.
                using (var cryptoStream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
                using (var writer = new StreamWriter(cryptoStream))
                {
                    // A null password is encrypted as the empty string.
                    writer.Write(plainText ?? string.Empty);
                }

                // ToArray still works on a MemoryStream that was closed when the CryptoStream was
                // disposed.
                return stream.ToArray();
            }
        }

        public static string DecryptStringFromBytes_Aes(byte[] cipherText)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(Key, IV))
            using (var stream = new MemoryStream(cipherText))
            using (var cryptoStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
            using (var reader = new StreamReader(cryptoStream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
