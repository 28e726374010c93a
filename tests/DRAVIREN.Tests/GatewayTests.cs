using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace DRAVIREN.Tests
{
    /// <summary>
    /// Starts the gateway stand-in from the project's root for the tests that talk to it, and
    /// stops it afterwards.
    /// </summary>
    public class GatewayFixture : IDisposable
    {
        private Process gateway;

        public GatewayFixture()
        {
            Merchant.Client();
            gateway = Process.Start(new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Gateway.exe") + "\" stubs/gateway/bank.xml") { UseShellExecute = false });
            Uri api = new Uri(FENROFENSettings.ApiURL);
            // This waits about ten seconds at most. If no connection succeeds, the constructor
            // returns anyway and the tests fail on their own requests.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient(api.Host, api.Port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            gateway.Kill();
        }
    }

    public class GatewayTests : IClassFixture<GatewayFixture>
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a freshly initialized
        /// client. GetResultValueByNameReadsTheLastReply relies on this to see no earlier reply.
        /// </summary>
        private FENROFENClient b2c = Merchant.Client();

        /// <summary>
        /// Builds a preorder for the given ID, stamped with the current date and time, for a fixed
        /// 1.36 CNY.
        /// </summary>
        private static PreOrder Order(String orderID)
        {
            PreOrder order = new PreOrder();
            order.setElement("merID", FENROFENSettings.MerchantID);
            order.setElement("orderID", orderID);
            order.setElement("orderDate", DateTime.Now.ToString("yyyyMMdd"));
            order.setElement("orderTime", DateTime.Now.ToString("HHmmss"));
            order.setElement("amount", "1.36");
            order.setElement("curType", "CNY");
            return order;
        }

        [Fact]
        public void QueryAccountBalance()
        {
            BOCOMB2COPReply reply = b2c.queryAccountBalance();
            Assert.Equal("0", reply.getRetCode());
            Assert.Equal("310066726018010012345", reply.getOpResult().getValueByName("settAccount"));
            Assert.Equal("测试商户", reply.getOpResult().getValueByName("accountName"));
            Assert.NotEqual("", reply.getOpResult().getValueByName("currBalance"));
        }

        [Fact]
        public void GetResultValueByNameReadsTheLastReply()
        {
            Assert.Equal("", b2c.GetResultValueByName("currBalance"));
            BOCOMB2COPReply reply = b2c.queryAccountBalance();
            Assert.Equal(reply.getOpResult().getValueByName("currBalance"), b2c.GetResultValueByName("currBalance"));
            Assert.Equal("", b2c.GetResultValueByName("unknown"));
        }

        [Fact]
        public void CreatePreOrderRefusesRepeatedOrderId()
        {
            // The tick count makes the ID new on every run, so only the second create within this
            // test meets the duplicate check.
            String id = "T" + DateTime.Now.Ticks;
            Assert.Equal("0", b2c.createPreOrder(Order(id)).getRetCode());
            BOCOMB2COPReply again = b2c.createPreOrder(Order(id));
            Assert.NotEqual("0", again.getRetCode());
            Assert.Equal("订单号重复", again.getErrorMessage());
        }

        [Fact]
        public void QueryOrderFindsListedOrders()
        {
            // The unknown ID in the middle is skipped. The gateway returns the other two in
            // request order, so row 1 is 2011062000003.
            BOCOMB2COPReply reply = b2c.queryOrder("2011031500002|unknown|2011062000003");
            Assert.Equal(2, reply.getOpResultSet().getOpresultNum());
            Assert.Equal("300.00", reply.getOpResultSet().getResultValueByName(1, "amount"));
        }

        [Fact]
        public void QueryOrderChecksItsInput()
        {
            Assert.Null(b2c.queryOrder(" "));
            Assert.Equal("查询订单信息不能为空", b2c.getLastErr());
            // Joining 21 null strings gives 20 separators, which split back into 21 entries, one
            // over the limit.
            Assert.Null(b2c.queryOrder(String.Join("|", new String[21])));
            Assert.Equal("一次查询订单信息数请不要超过20笔", b2c.getLastErr());
        }

        [Fact]
        public void QueryCurOrder()
        {
            // The gateway compares orderDate followed by orderTime ordinally with these 14-digit
            // bounds. Orders made by CreatePreOrderRefusesRepeatedOrderId carry the current date,
            // beyond this range's end, so the count of 4 holds in any test order.
            BOCOMB2COPReply reply = b2c.queryCurOrder("20101010000000", "20111009000000", "0", "0", "", "", "1", "1");
            Assert.Equal("4", reply.getOpResult().getValueByName("totalNumber"));
            Assert.Equal("2010101500001", reply.getOpResultSet().getResultValueByName(0, "order"));
        }

        [Fact]
        public void QueryHistoryOrderKeepsToTheDates()
        {
            BOCOMB2COPReply reply = b2c.queryHistoryOrder("20110101000000", "20110701000000", "0", "0", "", "", "1", "1");
            Assert.Equal("2", reply.getOpResult().getValueByName("totalNumber"));
            Assert.Equal("2011031500002", reply.getOpResultSet().getResultValueByName(0, "order"));
            Assert.Equal("2011062000003", reply.getOpResultSet().getResultValueByName(1, "order"));
        }

        [Fact]
        public void QueryRefundOfOneOrder()
        {
            // Refunds made by other tests get the current date as tranDate, outside this range, so
            // only this order's seeded refund is counted.
            BOCOMB2COPReply reply = b2c.queryRefund("20110101", "20111010", "0", "2011062000003", "0", "0");
            Assert.Equal("1", reply.getOpResult().getValueByName("totalNumber"));
            Assert.Equal("50.00", reply.getOpResultSet().getResultValueByName(0, "amount"));
        }

        [Fact]
        public void RefundIsRefusedBeyondWhatIsLeft()
        {
            // The ampersand checks that the comment survives XML escaping both ways. The gateway
            // subtracts an order's earlier refunds from its amount, so after 80.00 the 8.51 refund
            // is expected to exceed what remains.
            BOCOMB2COPReply first = b2c.refund("admin", "2011031500002", "20110315", "80.00", "质量问题&退货");
            Assert.Equal("0", first.getRetCode());
            Assert.Equal("质量问题&退货", first.getOpResult().getValueByName("merchantComment"));
            BOCOMB2COPReply reply = b2c.refund("admin", "2011031500002", "20110315", "8.51", "");
            Assert.Equal("退款金额超过可退金额", reply.getErrorMessage());
        }

        [Fact]
        public void DirectRefundNeedsAKnownOrder()
        {
            Assert.Equal("0", b2c.directRefund("admin", "2010101500001", "20101015", "10.00", "").getRetCode());
            Assert.Equal("订单不存在", b2c.directRefund("admin", "unknown", "20101015", "1.00", "").getErrorMessage());
        }

        [Fact]
        public void VerifyCustId()
        {
            Assert.Equal("0", b2c.verifyCustID("6222600110012345678", "张三", "15", "310101198001011234").getRetCode());
            // Only the customer name differs, and the gateway requires all four fields to match
            // one card.
            Assert.NotEqual("0", b2c.verifyCustID("6222600110012345678", "李四", "15", "310101198001011234").getRetCode());
        }

        [Fact]
        public void DownLoadSettlementWritesTheFile()
        {
            String dir = Path.Combine(Path.GetTempPath(), "settlement" + DateTime.Now.Ticks);
            Directory.CreateDirectory(dir);
            // A new directory on each run keeps a file from an earlier run from satisfying the
            // check.
            FENROFENSettings.SettlementFilePath = dir;
            Assert.Equal("0", b2c.downLoadSettlement("20110620").getRetCode());
            String text = File.ReadAllText(Path.Combine(dir, "FENROFEN_B2C_Settlement_20110620"));
            // This is checked by prefix because the gateway writes the fee and bank serial number
            // after the amount.
            Assert.Contains("PAY|2011062000003|20110620|090701|300.00", text);
            Directory.Delete(dir, true);
        }
    }
}
