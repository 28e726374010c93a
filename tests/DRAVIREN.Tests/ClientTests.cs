/*
 * Tests how FENROFENClient reports failures that don't come from the bank's answer: a refused
 * connection, a reply missing opRep or signData, and how the settings file's URL scheme and log
 * switch take effect. Each test calls Merchant.Client() first and then changes the shared static
 * FENROFENSettings.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace DRAVIREN.Tests
{
    public class ClientTests
    {
        [Fact]
        public void UnreachableGatewayIsACommunicationError()
        {
            FENROFENClient b2c = Merchant.Client();
            // Port 1 on loopback is expected to have no listener, so the balance query fails to
            // connect and returns null.
            FENROFENSettings.ApiURL = "http://127.0.0.1:1/B2CGateway";
            Assert.Null(b2c.queryAccountBalance());
            Assert.Equal("通讯异常!", b2c.getLastErr());
        }

        [Fact]
        public void ReplyWithoutOpRepOrSignDataIsAnError()
        {
            FENROFENClient b2c = Merchant.Client();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:8089/");
            server.Start();
            FENROFENSettings.ApiURL = "http://127.0.0.1:8089/B2CGateway";
            String[] bodies = { "<html>系统维护中</html>", "<BOCOMB2C><opRep><retCode>1</retCode></opRep></BOCOMB2C>" };
            String[] errors = { "XML包格式错:找不到节点opRep", "XML包格式错:找不到节点signData" };
            // Each pass registers one asynchronous accept that answers a single request with that
            // pass's body. The body is declared inside the loop, so each callback writes its own.
            // The synchronous query below is that request.
            for (int i = 0; i < bodies.Length; i++)
            {
                byte[] body = Encoding.GetEncoding("GBK").GetBytes(bodies[i]);
                server.BeginGetContext(r =>
                {
                    HttpListenerContext ctx = server.EndGetContext(r);
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }, null);
                Assert.Null(b2c.queryAccountBalance());
                Assert.Equal(errors[i], b2c.getLastErr());
            }
            server.Stop();
        }

        [Fact]
        public void HttpsApiUrlTurnsOnSsl()
        {
            Merchant.Client();
            String settings = Path.GetTempFileName();
            // A temporary copy with only the scheme changed to https. Parsing the untouched file
            // afterwards checks that the flag goes back to false and restores the shared setting
            // for other tests.
            File.WriteAllText(settings, File.ReadAllText(Merchant.Settings).Replace("http://127.0.0.1", "https://127.0.0.1"));
            new FENROFENSettings().parseXML(settings);
            Assert.True(FENROFENSettings.UseSSL);
            new FENROFENSettings().parseXML(Merchant.Settings);
            Assert.False(FENROFENSettings.UseSSL);
            File.Delete(settings);
        }

        [Fact]
        public void NothingIsLoggedWhenLogIsDisabled()
        {
            FENROFENClient b2c = Merchant.Client();
            // FileInfo.Length throws when the file is absent, so the log file must already exist
            // here. Comparing lengths catches any appended byte.
            long before = new FileInfo(FENROFENSettings.LogPath).Length;
            FENROFENSettings.EnableLog = false;
            b2c.queryOrder("");
            Assert.Equal(before, new FileInfo(FENROFENSettings.LogPath).Length);
        }
    }
}
