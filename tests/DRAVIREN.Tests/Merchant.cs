/*
 * Gives every test a client initialized from the shipped settings, with the project root as the
 * working directory, and tests signing through that client. Parallel test runs are off for the
 * assembly because tests share the static FENROFENSettings and the process's current directory.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVIREN.Tests
{
    /// <summary>
    /// Runs from the project's root, where the shipped settings' relative paths point, and
    /// starts each test from freshly parsed settings.
    /// </summary>
    static class Merchant
    {
        public const String Settings = "src/DRAVIREN/B2CMerchant.xml";

        public static FENROFENClient Client()
        {
            String dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries to the folder holding DRAVIREN.slnx. The first step
            // only drops BaseDirectory's trailing separator. If no folder matches,
            // GetDirectoryName returns null at the root and Path.Combine throws
            // ArgumentNullException.
            while (!File.Exists(Path.Combine(dir, "DRAVIREN.slnx")))
                dir = Path.GetDirectoryName(dir);
            Environment.CurrentDirectory = dir;
            FENROFENSettings.isAPIInitialize = false;
            FENROFENClient client = new FENROFENClient();
            Assert.Equal(0, client.initialize(Settings));
            return client;
        }
    }

    public class SignTests
    {
        [Fact]
        public void InitializeReadsMerchantIdFromCertificate()
        {
            // Cleared first so the assertion shows that initialize set the ID, not a value left by
            // an earlier test.
            FENROFENSettings.MerchantID = null;
            Merchant.Client();
            Assert.Equal("301310063009501", FENROFENSettings.MerchantID);
        }

        [Fact]
        public void DetachSignVerifiesOnlyUnchangedText()
        {
            FENROFENClient client = Merchant.Client();
            String sign = client.detachSign("<opRep>张三</opRep>");
            Assert.Equal(0, client.detachVerify("<opRep>张三</opRep>", sign));
            Assert.NotEqual(0, client.detachVerify("<opRep>李四</opRep>", sign));
        }

        [Fact]
        public void NetSignServerWritesDnAndSignatureToTheBuffers()
        {
            FENROFENClient client = Merchant.Client();
            StringBuilder dn = new StringBuilder(100);
            Assert.Equal(0, NetSignServer.sign_getdn(dn, 100));
            Assert.Contains("[301310063009501]", dn.ToString());
            StringBuilder sign = new StringBuilder(3000);
            // 4 is the byte length of the ASCII text dfdf. The signature written to the buffer
            // must then verify through the client.
            Assert.Equal(0, NetSignServer.sign_detachsign("dfdf", 4, 3, sign, 3000));
            Assert.Equal(0, client.detachVerify("dfdf", sign.ToString()));
        }

        [Fact]
        public void InitializeFailsOnWrongPassword()
        {
            Merchant.Client();
            String wrong = Path.GetTempFileName();
            // Only the 12345678 text differs between this temporary copy and the working settings
            // file.
            File.WriteAllText(wrong, File.ReadAllText(Merchant.Settings).Replace("12345678", "wrong"));
            FENROFENSettings.isAPIInitialize = false;
            FENROFENClient client = new FENROFENClient();
            Assert.NotEqual(0, client.initialize(wrong));
            Assert.Equal("签名控件初始化失败", client.getLastErr());
            File.Delete(wrong);
        }
    }
}
