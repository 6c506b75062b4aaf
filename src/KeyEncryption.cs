using System;
using System.Security.Cryptography;
using System.Text;

namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// Validates a licence key: a Base64 RSA signature (SHA-256, PKCS#1) over the e-mail and the
    /// component version, checked with the public key below.
    /// </summary>
    internal static class KeyEncryption
    {
        private const string PublicKeyXml =
            "<RSAKeyValue><Modulus>rN4hF1EXt3cVP4UcUH89u0KBDc7CcOEH1wO41amkcDmiIHURLdVdqHrPDTeTNNbCJTk8B7Z8/HDGUZG8U67XWuENCy7cM2nKU1RJHxGIGlV+XFFX9yUD8zXa7LQZUN8x+CgjvYIs6jcIgYYeJBblDOhL4AiErwXxbkAQ7J+4EtXX3clDiQF4ehQcA2k7fJOheWNBH7sh4Hhe4U65lppA+jpXIvBQVNeIEyzpPDPiDoJ+Wi4wf0kLwt2RkSkXoe5HnUs/BV8kMuycODHJ/CgWn11XbhJzSXOpe7vbrugBcPtHRgoF629bYGW4j3XtH2KbrDakf52KYZtX/tsgWIm4Pw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public static bool CheckKey(string email, string key)
        {
            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(PublicKeyXml);
                    byte[] data = Encoding.UTF8.GetBytes(email + OptimizationComponent.version);
                    return rsa.VerifyData(data, Convert.FromBase64String(key), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception)
            {
                // A key that is not Base64, or not a signature of the right length, is refused.
                return false;
            }
        }
    }
}
