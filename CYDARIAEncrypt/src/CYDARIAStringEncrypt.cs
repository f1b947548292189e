using System;
using System.Security.Cryptography;
using System.Text;

namespace CYDARIAEncrypt
{
	/// <summary>
	/// Encrypts the settings that are kept encrypted (the NAS share's user name and password):
	/// Encrypt turns PlainText into EncryptedText (Base64 of its UTF-8 bytes under AES-256-CBC with
	/// this class's own key), Decrypt turns EncryptedText back into PlainText. The server manager
	/// writes these values and the backup server reads them, both through this one class.
	/// </summary>
	public class CYDARIAStringEncrypt
	{
		private static readonly byte[] s_key;
		private static readonly byte[] s_iv;

		static CYDARIAStringEncrypt()
		{
			byte[] seed = Encoding.UTF8.GetBytes("CYDARIAEncrypt.CYDARIAStringEncrypt");
			using (SHA256 sha = SHA256.Create())
			{
				s_key = sha.ComputeHash(seed);
			}
			using (MD5 md5 = MD5.Create())
			{
				s_iv = md5.ComputeHash(seed);
			}
		}

		private string m_szPlainText = "";
		private string m_szEncryptedText = "";

		public string PlainText
		{
			get { return m_szPlainText; }
			set { m_szPlainText = value; }
		}

		public string EncryptedText
		{
			get { return m_szEncryptedText; }
			set { m_szEncryptedText = value; }
		}

		public void Encrypt()
		{
			using (Aes aes = Aes.Create())
			using (ICryptoTransform encryptor = aes.CreateEncryptor(s_key, s_iv))
			{
				byte[] plain = Encoding.UTF8.GetBytes(m_szPlainText ?? "");
				m_szEncryptedText = Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
			}
		}

		public void Decrypt()
		{
			using (Aes aes = Aes.Create())
			using (ICryptoTransform decryptor = aes.CreateDecryptor(s_key, s_iv))
			{
				byte[] encrypted = Convert.FromBase64String(m_szEncryptedText ?? "");
				m_szPlainText = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length));
			}
		}
	}
}
