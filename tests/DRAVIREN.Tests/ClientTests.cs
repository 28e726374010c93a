using System;
using System.IO;
using Xunit;

namespace DRAVIREN.Tests
{
    public class ClientTests
    {
        [Fact]
        public void UnreachableGatewayIsACommunicationError()
        {
            FENROFENClient b2c = Merchant.Client();
            FENROFENSettings.ApiURL = "http://127.0.0.1:1/B2CGateway";
            Assert.Null(b2c.queryAccountBalance());
            Assert.Equal("通讯异常!", b2c.getLastErr());
        }

        [Fact]
        public void HttpsApiUrlTurnsOnSsl()
        {
            Merchant.Client();
            String settings = Path.GetTempFileName();
            File.WriteAllText(settings, File.ReadAllText(Merchant.Settings).Replace("http://127.0.0.1", "https://127.0.0.1"));
            new FENROFENSettings().parseXML(settings);
            Assert.True(FENROFENSettings.UseSSL);
            File.Delete(settings);
        }

        [Fact]
        public void NothingIsLoggedWhenLogIsDisabled()
        {
            FENROFENClient b2c = Merchant.Client();
            long before = new FileInfo(FENROFENSettings.LogPath).Length;
            FENROFENSettings.EnableLog = false;
            b2c.queryOrder("");
            Assert.Equal(before, new FileInfo(FENROFENSettings.LogPath).Length);
        }
    }
}
