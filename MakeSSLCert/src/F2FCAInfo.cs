using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace MakeSSLCert
{
    internal class F2FCAInfo
    {
        public static byte[] CACert()
        {
            return m_bCACert;
        }


        public static string Password(string AccessGuid)
        {
            // Only an exact, case-sensitive match of this access code returns the password. Any
            // other value, including null, gets the empty Guid in braced "B" format, so callers
            // always receive a well-formed identifier instead of an exception.
            if (AccessGuid == "{F1100775-C223-4710-AF5D-A43588FCFD8B}")
                return m_sPassword;
            else
                return Guid.Empty.ToString("B");
        }


        public static string CAName()
        {
            return m_sCAName;
        }


        public static DateTime NotBefore()
        {
            return m_dtNotBefore;
        }


        public static DateTime NotAfter()
        {
            return m_dtNotAfter;
        }


        public static byte[] PrivateKey()
        {
            return m_bPrivateKey;
        }


        public static byte[] PublicKey()
        {
            return m_bPublicKey;
        }


        /// <summary>
        /// PEM text with CRLF line breaks, encoded as ASCII bytes.
        /// </summary>
        private static readonly byte[] m_bCACert = Encoding.ASCII.GetBytes("-----BEGIN CERTIFICATE-----\r\nCA_CERTIFICATE_PLACEHOLDER\r\n-----END CERTIFICATE-----\r\n");

        private static readonly string m_sPassword = string.Empty;

        private static readonly string m_sCAName = "TelroLin ObnoTra 2011 CA (T7)";

        /// <summary>
        /// Built from a raw tick count, so its DateTimeKind is Unspecified; NotAfter uses the same
        /// form.
        /// </summary>
        private static readonly DateTime m_dtNotBefore = new DateTime(634333638565119770L);

        private static readonly DateTime m_dtNotAfter = new DateTime(637493286565089766L);

        private static readonly byte[] m_bPrivateKey = Encoding.ASCII.GetBytes("PRIVATE_KEY_PLACEHOLDER");

        private static readonly byte[] m_bPublicKey = Encoding.ASCII.GetBytes("PUBLIC_KEY_PLACEHOLDER");
    }
}
