// Stands in for the bank's B2C payment gateway, which can't be had here. It listens at the
// address that bank.xml names, checks the merchant's signature on each request, answers each
// operation from the bank's side that it keeps in memory (seeded from bank.xml) and signs its
// reply with the bank's certificate, both through the sign.dll stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Web;
using System.Xml;

namespace Gateway
{
    public class Program
    {
        [DllImport("sign.dll")]
        static extern int sign_initialize(string certFile, string password, int ret);
        [DllImport("sign.dll")]
        static extern int sign_importCAcert(string certFile);
        [DllImport("sign.dll")]
        static extern int sign_detachsign(byte[] src, int srcLength, int temp, StringBuilder signData, int bufLength);
        [DllImport("sign.dll")]
        static extern int sign_detachverify(byte[] orig, int origLength, byte[] sign, int signLength, string temp, int temp1, string temp2, int temp3);

        static readonly Encoding GBK = Encoding.GetEncoding("GBK");
        static XmlDocument bank = new XmlDocument();
        static XmlElement account;
        static List<XmlElement> orders = new List<XmlElement>();
        static List<XmlElement> refunds = new List<XmlElement>();
        static List<XmlElement> cards = new List<XmlElement>();

        /// <summary>
        /// Optional argument: the data file, stubs/gateway/bank.xml by default.
        /// </summary>
        static void Main(string[] args)
        {
            bank.Load(args.Length > 0 ? args[0] : "stubs/gateway/bank.xml");
            XmlElement root = bank.DocumentElement;
            foreach (XmlNode node in root.ChildNodes)
            {
                XmlElement e = node as XmlElement;
                if (e == null) continue;
                if (e.Name == "Account") account = e;
                else if (e.Name == "Order") orders.Add(e);
                else if (e.Name == "Refund") refunds.Add(e);
                else if (e.Name == "Card") cards.Add(e);
            }
            if (sign_initialize(root.GetAttribute("certFile"), root.GetAttribute("certPassword"), 1) != 0
                || sign_importCAcert(root.GetAttribute("rootCertFile")) != 0)
            {
                Console.WriteLine("银行证书初始化失败");
                Environment.Exit(1);
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(root.GetAttribute("url"));
            listener.Start();
            Console.WriteLine("网关已启动: " + root.GetAttribute("url"));
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                string raw = ctx.Request.RawUrl;
                int q = raw.IndexOf('?');
                var p = HttpUtility.ParseQueryString(q < 0 ? "" : raw.Substring(q + 1), GBK);
                string opName = p["dse_operationName"];
                string opRep;
                try
                {
                    opRep = Answer(opName, p["reqData"] ?? "", p["signData"] ?? "");
                }
                catch (Exception ex)
                {
                    opRep = Rep("1", "请求处理失败:" + ex.Message, "", "");
                }
                Console.WriteLine(opName + " " + opRep);

                byte[] src = GBK.GetBytes(opRep);
                StringBuilder sign = new StringBuilder(3000);
                sign_detachsign(src, src.Length, 3, sign, 3000);
                byte[] body = GBK.GetBytes("<?xml version=\"1.0\" encoding=\"gb2312\"?><BOCOMB2C>" + opRep
                    + "<signData>" + sign + "</signData></BOCOMB2C>");
                ctx.Response.ContentType = "text/xml; charset=GBK";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        static string Answer(string opName, string reqData, string signData)
        {
            byte[] org = GBK.GetBytes(reqData);
            byte[] sign = Encoding.ASCII.GetBytes(signData);
            if (sign_detachverify(org, org.Length, sign, sign.Length, null, 0, null, 0) != 0)
                return Rep("1", "验证商户签名失败", "", "");
            XmlDocument req = new XmlDocument();
            req.LoadXml(reqData);

            if (opName == "cb2201_AccountBalanceOp")
            {
                decimal curr = Amount(account, "balance"), fees = 0;
                foreach (XmlElement o in orders)
                {
                    if (o.GetAttribute("tranState") != "1") continue;
                    curr += Amount(o, "amount");
                    fees += Amount(o, "fee");
                }
                foreach (XmlElement r in refunds)
                    curr -= Amount(r, "amount");
                return Rep("0", "", "<settAccount>" + account.GetAttribute("settAccount") + "</settAccount><accountName>"
                    + Escape(account.GetAttribute("accountName")) + "</accountName><currBalance>" + Money(curr)
                    + "</currBalance><validBalance>" + Money(curr - fees) + "</validBalance>", "");
            }
            if (opName == "cb2210_create_orderOp")
            {
                if (Find(Param(req, "orderID")) != null)
                    return Rep("1", "订单号重复", "", "");
                XmlElement o = Record("Order", "order", Param(req, "orderID"), "orderDate", Param(req, "orderDate"),
                    "orderTime", Param(req, "orderTime"), "curType", Param(req, "curType"),
                    "amount", Money(decimal.Parse(Param(req, "amount"), CultureInfo.InvariantCulture)),
                    "tranDate", "", "tranTime", "", "tranState", "0", "orderState", "0", "fee", "0.00",
                    "bankSerialNo", "", "bankBatNo", "", "cardType", "", "merchantBatNo", Param(req, "payBatchNo"),
                    "merchantComment", Param(req, "orderMono"), "bankComment", "");
                orders.Add(o);
                return Rep("0", "", Fields(o), "");
            }
            if (opName == "cb2202_queryOrderOp")
            {
                List<XmlElement> found = new List<XmlElement>();
                foreach (string id in Param(req, "orders").Split('|'))
                {
                    XmlElement o = Find(id);
                    if (o != null) found.Add(o);
                }
                return Rows(found);
            }
            if (opName == "cb2203_queryCurOrderOp" || opName == "cb2204_queryHistoryOrderOp")
            {
                bool cur = opName == "cb2203_queryCurOrderOp";
                string beg = Param(req, cur ? "beginTime" : "beginDate"), end = Param(req, cur ? "endTime" : "endDate");
                List<XmlElement> found = new List<XmlElement>();
                foreach (XmlElement o in orders)
                {
                    string t = o.GetAttribute("orderDate") + o.GetAttribute("orderTime");
                    if (string.CompareOrdinal(t, beg) >= 0 && string.CompareOrdinal(t, end) <= 0) found.Add(o);
                }
                return Rows(found);
            }
            if (opName == "cb2206_RefundOp" || opName == "cb2212_DirectRefundOp")
            {
                XmlElement o = Find(Param(req, "order"));
                if (o == null)
                    return Rep("1", "订单不存在", "", "");
                decimal amount = decimal.Parse(Param(req, "amount"), CultureInfo.InvariantCulture);
                decimal left = o.GetAttribute("tranState") == "1" ? Amount(o, "amount") : 0;
                foreach (XmlElement r in refunds)
                    if (r.GetAttribute("order") == o.GetAttribute("order")) left -= Amount(r, "amount");
                if (amount <= 0 || amount > left)
                    return Rep("1", "退款金额超过可退金额", "", "");
                DateTime now = DateTime.Now;
                XmlElement refund = Record("Refund", "order", o.GetAttribute("order"), "orderDate", o.GetAttribute("orderDate"),
                    "orderTime", o.GetAttribute("orderTime"), "curType", o.GetAttribute("curType"), "amount", Money(amount),
                    "tranDate", now.ToString("yyyyMMdd"), "tranTime", now.ToString("HHmmss"), "tranState", "1",
                    "refundType", opName == "cb2206_RefundOp" ? "0" : "1", "operator", Param(req, "operator"),
                    "merchantComment", Param(req, "comment"));
                refunds.Add(refund);
                return Rep("0", "", Fields(refund), "");
            }
            if (opName == "cb2205_queryRefundOp")
            {
                string beg = Param(req, "beginDate"), end = Param(req, "endDate"), order = Param(req, "order");
                List<XmlElement> found = new List<XmlElement>();
                foreach (XmlElement r in refunds)
                {
                    string d = r.GetAttribute("tranDate");
                    if (string.CompareOrdinal(d, beg) >= 0 && string.CompareOrdinal(d, end) <= 0
                        && (order == "" || order == r.GetAttribute("order"))) found.Add(r);
                }
                return Rows(found);
            }
            if (opName == "cb2208_verifyCustIDOp")
            {
                foreach (XmlElement c in cards)
                    if (c.GetAttribute("cardNo") == Param(req, "cardNo") && c.GetAttribute("custName") == Param(req, "custName")
                        && c.GetAttribute("certType") == Param(req, "certType") && c.GetAttribute("certNo") == Param(req, "certNo"))
                        return Rep("0", "", "", "");
                return Rep("1", "客户身份信息不符", "", "");
            }
            if (opName == "cb2207_downLoadSettlementOp")
            {
                string date = Param(req, "date");
                StringBuilder text = new StringBuilder();
                foreach (XmlElement o in orders)
                    if (o.GetAttribute("tranDate") == date)
                        text.Append("PAY|" + o.GetAttribute("order") + "|" + date + "|" + o.GetAttribute("tranTime") + "|"
                            + o.GetAttribute("amount") + "|" + o.GetAttribute("fee") + "|" + o.GetAttribute("bankSerialNo") + "\n");
                foreach (XmlElement r in refunds)
                    if (r.GetAttribute("tranDate") == date)
                        text.Append("REFUND|" + r.GetAttribute("order") + "|" + date + "|" + r.GetAttribute("tranTime") + "|"
                            + r.GetAttribute("amount") + "\n");
                return Rep("0", "", "<settlementFile>" + Escape(text.ToString()) + "</settlementFile>", "");
            }
            return Rep("1", "未知交易:" + opName, "", "");
        }

        static string Rep(string retCode, string errMsg, string opResult, string opResultSet)
        {
            return "<opRep><retCode>" + retCode + "</retCode><errMsg>" + Escape(errMsg) + "</errMsg><opResult>"
                + opResult + "</opResult><opResultSet>" + opResultSet + "</opResultSet></opRep>";
        }

        static string Rows(List<XmlElement> found)
        {
            StringBuilder rows = new StringBuilder();
            foreach (XmlElement e in found)
                rows.Append("<opResult>" + Fields(e) + "</opResult>");
            return Rep("0", "", "<totalNumber>" + found.Count + "</totalNumber>", rows.ToString());
        }

        static string Fields(XmlElement e)
        {
            StringBuilder s = new StringBuilder();
            foreach (XmlAttribute a in e.Attributes)
                s.Append("<" + a.Name + ">" + Escape(a.Value) + "</" + a.Name + ">");
            return s.ToString();
        }

        static XmlElement Record(string name, params string[] fields)
        {
            XmlElement e = bank.CreateElement(name);
            for (int i = 0; i < fields.Length; i += 2)
                e.SetAttribute(fields[i], fields[i + 1] ?? "");
            return e;
        }

        static XmlElement Find(string order)
        {
            foreach (XmlElement o in orders)
                if (o.GetAttribute("order") == order) return o;
            return null;
        }

        static string Param(XmlDocument req, string name)
        {
            XmlNode n = req.GetElementsByTagName(name).Item(0);
            return n == null ? "" : n.InnerText;
        }

        static decimal Amount(XmlElement e, string name)
        {
            return decimal.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture);
        }

        static string Money(decimal d)
        {
            return d.ToString("0.00", CultureInfo.InvariantCulture);
        }

        static string Escape(string s)
        {
            return SecurityElement.Escape(s);
        }
    }
}
