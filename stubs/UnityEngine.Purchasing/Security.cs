// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and the generated
// GooglePlayTangle/AppleTangle data. Google Play receipts are checked for real: the signature
// against the store's public key held in the tangle data, and the package name. There is no
// Apple store here, so any other receipt is refused.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine.Purchasing.Security
{
    /// <summary>
    /// Validate accepts only a GooglePlay envelope. It checks the payload's SHA1 RSA signature
    /// against the key from GooglePlayTangle, which is the purchasing store's public key, then
    /// matches the package name, and wraps any other failure in IAPSecurityException.
    /// </summary>
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string _message) : base(_message) { }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        string transactionID { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public static class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return StandardPurchasingModule.key.ExportSubjectPublicKeyInfo();
        }
    }

    public static class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public class CrossPlatformValidator
    {
        readonly byte[] googlePublicKey;
        readonly string bundleId;

        /// <summary>
        /// The Apple root certificate is ignored.
        /// </summary>
        public CrossPlatformValidator(byte[] _googlePublicKey, byte[] _appleRootCert, string _bundleId)
        {
            googlePublicKey = _googlePublicKey;
            bundleId = _bundleId;
        }

        public IPurchaseReceipt[] Validate(string _unityReceipt)
        {
            try
            {
                Dictionary<string, string> receipt = JsonSerializer.Deserialize<Dictionary<string, string>>(_unityReceipt);
                if (receipt["Store"] != "GooglePlay")
                {
                    throw new IAPSecurityException("Store not supported: " + receipt["Store"]);
                }
                Dictionary<string, string> payload = JsonSerializer.Deserialize<Dictionary<string, string>>(receipt["Payload"]);
                string json = payload["json"];
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportSubjectPublicKeyInfo(googlePublicKey, out _);
                    if (!rsa.VerifyData(Encoding.UTF8.GetBytes(json), Convert.FromBase64String(payload["signature"]), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
                    {
                        throw new IAPSecurityException("Invalid signature");
                    }
                }
                JsonElement purchase = JsonDocument.Parse(json).RootElement;
                if (purchase.GetProperty("packageName").GetString() != bundleId)
                {
                    throw new IAPSecurityException("Invalid bundle id");
                }
                return new IPurchaseReceipt[] { new GooglePlayReceipt { productID = purchase.GetProperty("productId").GetString(), transactionID = purchase.GetProperty("orderId").GetString() } };
            }
            catch (IAPSecurityException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new IAPSecurityException("Invalid receipt: " + e.Message);
            }
        }
    }
}
