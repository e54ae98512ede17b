// Stand-in for the PHP_Encryption library's AES half: AES-256-CBC with PKCS7 padding, as PHP's
// openssl functions use it, handed on to .NET's Aes. Text goes out as URL-safe Base64.
using System;
using System.Security.Cryptography;
using System.Text;

namespace PHP_Encryption
{
    public class AEStoPHPCryptography
    {
        public byte[] EncryptionKey { get; private set; }
        public byte[] EncryptionIV { get; private set; }

        public void GenerateRandomKeys()
        {
            EncryptionKey = RandomNumberGenerator.GetBytes(32);
            EncryptionIV = RandomNumberGenerator.GetBytes(16);
        }

        public string Encrypt(string _plainText)
        {
            using (Aes aes = Create())
            {
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(_plainText ?? ""), EncryptionIV);
                return Convert.ToBase64String(cipher).Replace('+', '-').Replace('/', '_');
            }
        }

        public string Decrypt(string _cipherText)
        {
            if (string.IsNullOrEmpty(_cipherText))
            {
                return "";
            }
            using (Aes aes = Create())
            {
                byte[] cipher = Convert.FromBase64String(_cipherText.Trim().Replace('-', '+').Replace('_', '/'));
                return Encoding.UTF8.GetString(aes.DecryptCbc(cipher, EncryptionIV));
            }
        }

        Aes Create()
        {
            Aes aes = Aes.Create();
            aes.Key = EncryptionKey;
            return aes;
        }
    }
}
