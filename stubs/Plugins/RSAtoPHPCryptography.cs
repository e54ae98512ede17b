// Stand-in for the PHP_Encryption library's RSA half: reads the server's PEM certificate and
// encrypts with its public key (PKCS#1 v1.5, PHP's openssl default), handed on to .NET's RSA.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PHP_Encryption
{
    public class RSAtoPHPCryptography
    {
        RSA publicKey;

        public void LoadCertificateFromString(string _certificate)
        {
            publicKey = X509Certificate2.CreateFromPem(_certificate).GetRSAPublicKey();
        }

        public byte[] Encrypt(byte[] _data)
        {
            return publicKey.Encrypt(_data, RSAEncryptionPadding.Pkcs1);
        }
    }
}
