/*
 * Combines a certificate file and a PEM private key file into a PKCS#12 archive using
 * BouncyCastle. LoadCertificate reads both files and stores the key under one alias with the
 * certificate as its chain. It then saves the store with a fresh random password and returns the
 * archive bytes, that password and the certificate.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Evribex.Tracking.Logistic.Mobile.Security.Shared
{
    internal static class SecurityUtilities
    {
        public static (byte[], string, X509Certificate2) LoadCertificate(string crtPath, string keyPath)
        {
            // Parsed by .NET first, then converted into a BouncyCastle entry for the store.
            var x509Certificate = new X509Certificate2(File.ReadAllBytes(crtPath));
            var privateKey = ReadPrivateKeyFromFile(keyPath);

            var bouncyCertificate = new X509CertificateEntry(
                   DotNetUtilities.FromX509Certificate(x509Certificate));

            var builder = new Pkcs12StoreBuilder();
            builder.SetUseDerEncoding(true);
            var store = builder.Build();
            // A single key entry whose chain is just this certificate.
            store.SetKeyEntry(
                "BriveriaKey",
                new AsymmetricKeyEntry(privateKey),
                new[] { bouncyCertificate }
            );
            byte[] output = null;
            // A new 32-character hex password is made on each call, and the caller needs the
            // returned value to open the archive.
            var password = Guid.NewGuid().ToString("N");
            using (var stream = new MemoryStream())
            {
                store.Save(stream, password.ToCharArray(), new SecureRandom());
                output = stream.ToArray();
            }
            // Re-encoded with definite lengths throughout.
            return (Pkcs12Utilities.ConvertToDefiniteLength(output), password, x509Certificate);
        }

        private static AsymmetricKeyParameter ReadPrivateKeyFromFile(string keyPath)
        {
            using (var reader = File.OpenText(keyPath))
            {
                // The PEM's first object must be a key pair with a private part. Anything else, or
                // nothing at all, throws EncryptionException naming the file.
                if (!(new PemReader(reader).ReadObject() is AsymmetricCipherKeyPair keyPair) ||
                    keyPair.Private == null)
                {
                    throw new EncryptionException("could not read private key from file: " + keyPath);
                }

                return keyPair.Private;
            }
        }
    }
}
