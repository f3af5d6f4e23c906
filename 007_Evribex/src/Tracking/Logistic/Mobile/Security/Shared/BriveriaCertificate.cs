/*
 * Loads a certificate and its private key from files and keeps them together as an
 * X509Certificate2 and as a password-protected PKCS#12 blob.
 */
using System.Security.Cryptography.X509Certificates;

namespace Evribex.Tracking.Logistic.Mobile.Security.Shared
{
    public class BriveriaCertificate
    {
        public X509Certificate2 X509Certificate { get; private set; }
        public byte[] Pkcs12Data { get; private set; }
        public string Password { get; private set; }

        /// <summary>
        /// Both files are read during construction, so any read or parse error surfaces here.
        /// </summary>
        public BriveriaCertificate(string crtPath, string keyPath)
        {
            (Pkcs12Data, Password, X509Certificate) = SecurityUtilities.LoadCertificate(crtPath, keyPath);
        }
    }
}
