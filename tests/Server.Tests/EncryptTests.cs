using CYDARIAEncrypt;
using Xunit;

namespace Server.Tests
{
	public class EncryptTests
	{
		/// <summary>What the server manager encrypts (the NAS credentials), the server decrypts.</summary>
		[Fact]
		public void EncryptedTextDecryptsToThePlainText()
		{
			CYDARIAStringEncrypt writer = new CYDARIAStringEncrypt();
			writer.PlainText = "NAS password";
			writer.Encrypt();
			Assert.NotEqual("NAS password", writer.EncryptedText);

			CYDARIAStringEncrypt reader = new CYDARIAStringEncrypt();
			reader.EncryptedText = writer.EncryptedText;
			reader.Decrypt();
			Assert.Equal("NAS password", reader.PlainText);
		}
	}
}
