using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;


namespace MakeSSLCert
{
    /// <summary>
    /// Makes the backup server's SSL certificate and registers it in the local machine's personal
    /// ("MY") store, with its private key.
    /// </summary>
    public class MakeLocalCert
    {
        /// <summary>
        /// Generates a new RSA key and a self-signed server certificate for it: subject "CN=" + CN,
        /// the id (a braced Guid) as a URI subject alternative name (shown as "URL={...}"), for
        /// server authentication, valid for ten years. A certificate of the same subject already
        /// in the store is replaced.
        /// </summary>
        /// <returns>True when the certificate is in the store; otherwise false.</returns>
        public bool MakeServerSSLCertificate(string CN, string certId)
        {
            try
            {
                SecureRandom random = new SecureRandom();
                RsaKeyPairGenerator keyGenerator = new RsaKeyPairGenerator();
                keyGenerator.Init(new KeyGenerationParameters(random, 2048));
                // A private part with a leading zero byte is stored, but Mono's TLS cannot load such a
                // key (its certificate then has no private key for the handshake): that pair is made again.
                AsymmetricCipherKeyPair serverKeys;
                RSAParameters rsaParameters;
                do
                {
                    serverKeys = keyGenerator.GenerateKeyPair();
                    rsaParameters = DotNetUtilities.ToRSAParameters((Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)serverKeys.Private);
                }
                while (rsaParameters.D[0] == 0 || rsaParameters.DP[0] == 0 || rsaParameters.DQ[0] == 0 || rsaParameters.InverseQ[0] == 0);

                X509Name subject = new X509Name("CN=" + CN);
                X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
                generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
                generator.SetSubjectDN(subject);
                generator.SetIssuerDN(subject);
                generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
                generator.SetNotAfter(DateTime.UtcNow.AddYears(10));
                generator.SetPublicKey(serverKeys.Public);
                generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, certId)));
                generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
                generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
                Org.BouncyCastle.X509.X509Certificate cert = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", serverKeys.Private, random));

                // The certificate and its key go to the store through a PKCS#12 blob.
                string pfxPassword = Guid.NewGuid().ToString("N");
                Pkcs12Store pfx = new Pkcs12StoreBuilder().Build();
                pfx.SetKeyEntry(certId, new AsymmetricKeyEntry(serverKeys.Private), new X509CertificateEntry[] { new X509CertificateEntry(cert) });
                MemoryStream pfxStream = new MemoryStream();
                pfx.Save(pfxStream, pfxPassword.ToCharArray(), random);
                X509Certificate2 serverCert = new X509Certificate2(pfxStream.ToArray(), pfxPassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);

                X509Store store = new X509Store("MY", StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                try
                {
                    foreach (X509Certificate2 existing in store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, serverCert.Subject, false))
                    {
                        store.Remove(existing);
                        RSACryptoServiceProvider oldKey = new RSACryptoServiceProvider(KeyContainer(new X509CertificateParser().ReadCertificate(existing.RawData)));
                        oldKey.PersistKeyInCsp = false;
                        oldKey.Clear();
                    }
                    store.Add(serverCert);
                    RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(KeyContainer(cert));
                    rsa.ImportParameters(rsaParameters);
                    rsa.PersistKeyInCsp = true;
                    rsa.Clear();
                }
                finally
                {
                    store.Close();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Mono's store keeps only the certificate, and finds its private key in the machine key
        /// container named by the upper-case hex hash of the certificate's signed part (with the
        /// signature's hash algorithm, SHA-256 here): the key is kept there, so the store hands it
        /// back, and a replaced certificate's key is removed from there.
        /// </summary>
        private static CspParameters KeyContainer(Org.BouncyCastle.X509.X509Certificate cert)
        {
            byte[] hash = SHA256.Create().ComputeHash(cert.GetTbsCertificate());
            CspParameters cspParams = new CspParameters();
            cspParams.KeyContainerName = BitConverter.ToString(hash).Replace("-", "");
            cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
            return cspParams;
        }
    }
}
