using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace AutoMate.Utilities.v11
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringManager
    {
        /// <summary>
        /// Encrypts the text with AES-256-CBC in OpenSSL's salted format: Base64 of "Salted__", a random
        /// 8-byte salt and the cipher text, with key and IV derived from passphrase and salt as
        /// OpenSSL's EVP_BytesToKey does with MD5 and one round.
        /// </summary>
        public static string EncryptAES256Salted(string text, string passphrase)
        {
            var salt = new byte[8];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            var password = Encoding.UTF8.GetBytes(passphrase);
            byte[] keyAndIv = new byte[0], block = new byte[0];
            using (var md5 = MD5.Create())
            {
                while (keyAndIv.Length < 48)
                {
                    block = md5.ComputeHash(block.Concat(password).Concat(salt).ToArray());
                    keyAndIv = keyAndIv.Concat(block).ToArray();
                }
            }

            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(keyAndIv.Take(32).ToArray(), keyAndIv.Skip(32).ToArray()))
            {
                var plain = Encoding.UTF8.GetBytes(text);
                var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(Encoding.ASCII.GetBytes("Salted__").Concat(salt).Concat(cipher).ToArray());
            }
        }
    }
}
