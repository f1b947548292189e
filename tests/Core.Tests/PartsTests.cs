using System;
using System.IO;
using DDSErrorLib;
using LorneNex;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Math;
using SerialObj;
using Xunit;

public class PartsTests
{
    [Fact]
    public void LoggerInNormalModeWritesOnlyErrorsToItsFile()
    {
        string dir = Path.Combine(Path.GetTempPath(), "lblog" + Guid.NewGuid().ToString("N"));
        var logger = new LBLogger("Caption") { OutputFolder = dir, OutputTag = "T" };
        logger.Log(LBLogger.Level.Info, "quiet");
        logger.Log(LBLogger.Level.Error, "loud");
        string text = File.ReadAllText(Directory.GetFiles(dir)[0]);
        Assert.Contains("loud", text);
        Assert.DoesNotContain("quiet", text);
    }

    [Fact]
    public void StatsAddUpAndReportTheirResourceStrings()
    {
        var stats = new LBStats();
        stats.RegisterStat("ChecksumFilesChecked", 1);
        // Registered at 1 and then 2 added gives the 3 checked below. Registering again with 0
        // does not reset it.
        stats.AddStat("ChecksumFilesChecked", 2);
        stats.RegisterStat("ChecksumFilesChecked", 0);
        string xml = stats.GetStatsXml();
        Assert.Contains("<Name>Files Checksummed</Name>", xml);
        Assert.Contains("<Group>Checksum</Group>", xml);
        Assert.Contains("<Value>3</Value>", xml);
    }

    [Fact]
    public void KeyPairSurvivesItsSerializedForm()
    {
        var gen = new RsaKeyPairGenerator();
        gen.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
        AsymmetricCipherKeyPair pair = gen.GenerateKeyPair();
        var sobj = new SObj();
        var cpub = new SObj.CipherPublicKey();
        var cprv = new SObj.CipherPrivateKey();
        byte[] pub = sobj.getPublicKeyBytes((RsaKeyParameters)pair.Public, ref cpub);
        byte[] prv = sobj.getPriviateKeyBytes((RsaPrivateCrtKeyParameters)pair.Private, ref cprv);
        Assert.Equal(((RsaKeyParameters)pair.Public).Modulus, sobj.recreateASymCipherPublicKey(sobj.getPublicCipher(pub)).Modulus);
        Assert.Equal(((RsaPrivateCrtKeyParameters)pair.Private).Exponent, sobj.recreateASymCipherPrivateKey(sobj.getPrivateCipher(prv)).Exponent);
        // Public key bytes are rejected when read as a private key.
        Assert.Throws<InvalidCastException>(() => sobj.getPrivateCipher(pub));
    }

    [Fact]
    public void ErrorTextsAreRecognised()
    {
        Assert.True(DDSErrors.IsError("Error - x"));
        // The "Error" prefix is matched with its case.
        Assert.False(DDSErrors.IsError("error - x"));
        Assert.True(DDSErrors.IsError(""));
        string text = DDSErrors.GetErrorString(DDSErrors.DDSERROR.TRANSPORT_EXCEPTION);
        // Matches text that has been upper-cased.
        Assert.True(DDSErrors.IsErrorString(text.ToUpper(), DDSErrors.DDSERROR.TRANSPORT_EXCEPTION));
    }
}
