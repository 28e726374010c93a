/*
 * Builds signed XML requests for a remote payment API, sends them over a connection, and checks
 * the signature on each reply before handing it back. FENROFENClient.initialize must succeed
 * first: it reads settings, loads the merchant certificate and root certificate through the native
 * sign.dll functions, and sets a static flag. After that, each operation method fills a
 * BOCOMB2COPRequest with named parameters, turns it into XML, and passes it to executeOperation.
 * executeOperation signs the request, sends it, extracts the <opRep> block and its <signData>, and
 * verifies them before the reply is parsed into a BOCOMB2COPReply. Failures return null or a
 * nonzero code and leave a message in lastErr.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace DRAVIREN
{
    /// <summary>
    /// Ordered list of NamedValue entries taken from a reply, read by index or by name. Entries
    /// keep the order in which they were added, and duplicates are kept.
    /// </summary>
    public class OpResult
    {
        //用于解析返回的结果
        private System.Collections.ArrayList result;//采用动态数组保存参数列表

        /// <summary>
        /// Starts empty, so getNamedValueNum returns 0 and getValueByName returns "" until entries
        /// are added.
        /// </summary>
        public OpResult()
        {
            result = new System.Collections.ArrayList();
        }
        public void addNamedValue(NamedValue nv)
        {
            result.Add(nv);
        }

        public int getNamedValueNum()
        {
            return result.Count;
        }

        /// <summary>
        /// An index at or past Count gives null rather than an exception; a negative index still
        /// reaches the ArrayList indexer and throws.
        /// </summary>
        public NamedValue getNamedValue(int i)
        {
            if (result.Count <= i)
                return null;
            else
                return (NamedValue)result[i];
        }

        /// <summary>
        /// Scans from the start and returns the value of the first entry whose name matches exactly
        /// and case-sensitively, so a later duplicate name is never returned. Both an empty list
        /// and a missing name give "", so callers cannot tell "absent" from "present with empty
        /// value".
        /// </summary>
        public string getValueByName(string name)
        {
            if (result.Count < 1)
            {
                return "";
            }

            for (int i = 0; i < result.Count; i++)
            {
                NamedValue nv = (NamedValue)result[i];
                if (nv.name.Equals(name))
                {
                    return nv.value;

                }
            }

            return "";
        }

        /// <summary>
        /// Empties the list so the same instance can be filled again.
        /// </summary>
        public void releaseAll()
        {
            result.Clear();
        }
    }
}

namespace DRAVIREN
{
    /// <summary>
    /// Client 的摘要说明。
    /// </summary>
    public class FENROFENClient
    {
        /// <summary>
        /// Message from the most recent failure, read through getLastErr. Success paths do not
        /// clear it, so after a successful call it may still hold an older message.
        /// </summary>
        private string lastErr;
        /// <summary>
        /// Created lazily on the first executeOperation call and reused by every later call on this
        /// client.
        /// </summary>
        private FENROFENConnection connection;
        /// <summary>
        /// Full text of the last response whose bank signature verified; GetResultValueByName
        /// reparses it.
        /// </summary>
        private string lastRepContent;

        /// <summary>
        /// Native entry point that loads the merchant certificate file with its password. The
        /// caller treats a return of 0 as success. Strings are marshaled as ANSI with stdcall
        /// convention.
        /// </summary>
        [DllImportAttribute("sign.dll",EntryPoint = "sign_initialize", CharSet = CharSet.Ansi,
            ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int sign_initialize(
          String certFile,
          String password,
          int ret);

        /// <summary>
        /// Writes the certificate's distinguished name into the caller's StringBuilder. The length
        /// argument is passed alongside it, and callers pass the same number they used for the
        /// builder's capacity.
        /// </summary>
        [DllImportAttribute("sign.dll",EntryPoint = "sign_getdn", CharSet = CharSet.Ansi,
            ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int sign_getdn(
          StringBuilder dn,
          int dnLength
        );

        /// <summary>
        /// Loads the root certificate that sign_detachverify checks signatures against; returns 0
        /// on success.
        /// </summary>
        [DllImportAttribute("sign.dll",EntryPoint = "sign_importCAcert", CharSet = CharSet.Ansi,
            ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int sign_importCAcert(
          String certFile
        );

        /// <summary>
        /// Produces a detached signature of srcLength bytes of srcData and writes its text into
        /// signData, whose capacity is given in signLength. Callers treat nonzero as failure.
        /// </summary>
        [DllImportAttribute("sign.dll",	EntryPoint = "sign_detachsign", CharSet = CharSet.Ansi,
            ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int sign_detachsign(
           byte[] srcData,
           int srcLength,
           int temp,
           StringBuilder signData,
           int signLength
        );

        /// <summary>
        /// Checks a detached signature (snbuf) against the original bytes (origbuf); 0 means the
        /// signature verified. The callers in this class pass null and 0 for the last four
        /// arguments.
        /// </summary>
        [DllImportAttribute("sign.dll", EntryPoint = "sign_detachverify", CharSet = CharSet.Ansi,
            ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int sign_detachverify(
            byte[] origbuf,
            int origleng,
            byte[] snbuf,
            int snleng,
            String temp,
            int temp1,
            String temp2,
            int temp3
        );



        /// <summary>
        /// Returns the message from the most recent failure, or null if nothing has failed yet on
        /// this instance.
        /// </summary>
        public string getLastErr()
        {
            return this.lastErr;
        }

        /// <summary>
        /// 初始化API
        /// </summary>
        public int initialize(string fileName)
        {
            // The flag is static on FENROFENSettings, so once any client has initialized
            // successfully, every later call on any instance returns 0 without rereading the
            // settings file.
            if (FENROFENSettings.isAPIInitialize)
            {
                return 0;
            }

            FENROFENSettings s = new FENROFENSettings();
            int ret;
            // A nonzero code from the settings parser is returned unchanged, with lastErr set to
            // an empty string rather than a message.
            ret = s.parseXML(fileName);
            if (ret != 0)
            {
                lastErr = "";
                return ret;
            }
            // Loads the merchant certificate named in the settings just parsed, so parseXML must
            // run first.
            ret = FENROFENClient.sign_initialize(FENROFENSettings.MerchantCertFilePath, FENROFENSettings.MerchantCertPassword, 1);

            if (ret != 0)
            {
                lastErr = "签名控件初始化失败";
                log("API Initialize", "签名控件初始化失败", "商户证书初始化失败");
                return ret;
            }

            StringBuilder erp = new StringBuilder(100);
            // The DN is read into a 100-character buffer. It is printed only when the call returns
            // 0, but the parsing below runs whatever the return value is.
            ret = FENROFENClient.sign_getdn(erp, 100);
            if (ret == 0)
            {
                System.Console.WriteLine(erp);
            }
            string dn = erp.ToString();
            // MerchantID is the 15 characters after the first '[' in the DN. For
            // "CN=[123456789012345]" it yields "123456789012345". With no '[', IndexOf gives -1,
            // so the slice starts at index 0. Fewer than 15 characters after the start makes
            // Substring throw.
            FENROFENSettings.MerchantID = dn.Substring(dn.IndexOf("[") + 1, 15);


            // If this step fails, MerchantID is already set but the initialized flag is not, so
            // the next initialize call runs every step again.
            ret = FENROFENClient.sign_importCAcert(FENROFENSettings.RootCertFile);
            if (ret != 0)
            {
                lastErr = "签名控件初始化失败";
                log("API Initialize", "签名控件初始化失败", "根证书初始化失败");
                return ret;
            }

            // The flag is set only after all three native steps succeed, and executeOperation
            // refuses to run until then.
            FENROFENSettings.isAPIInitialize = true;
            log("API Initialize", "API初始化完成", "");
            return 0;
        }
        /// <summary>
        /// 账户余额查询
        /// </summary>
        /// <returns>交易反馈信息 request succeeded=0:账户余额查询成功;request failed=返回响应码:账户余额查询失败</returns>
        public BOCOMB2COPReply queryAccountBalance()
        {
            // Every operation method follows the same pipeline: build parameters, set the
            // operation name, serialize, log the request, executeOperation, parse the reply, and
            // return it. A null return means failure, with the reason in lastErr. Here settAccount
            // is added with a null value, which serializes as an empty <settAccount></settAccount>
            // element.
            BOCOMB2COPRequest req = new BOCOMB2COPRequest();
            req.addParam("merchantID", FENROFENSettings.MerchantID);
            req.addParam("settAccount", null);
            req.setOpName("cb2201_AccountBalanceOp");

            string req_str = req.getXML();

            if (req_str == null)
            {
                lastErr = "请求数据组包错误";
                log("账户余额查询", "交易请求信息", "请求数据组包错误");
                return null;
            }

            log("账户余额查询", "交易请求报文", req_str);

            // A null result means executeOperation has already set lastErr, so this method only
            // logs it.
            string result = executeOperation("cb2201_AccountBalanceOp", req_str);

            if (result == null)
            {
                log("账户余额查询", "交易返回信息", "ERROR:" + lastErr);
                return null;
            }

            BOCOMB2COPReply reply = new BOCOMB2COPReply();
            // A nonzero parse result replaces lastErr with the reply's own error, and the return
            // code is logged with it.
            int ret = reply.parseXML(result);

            if (ret != 0)
            {
                lastErr = reply.getLastErr();
                log("账户余额查询", "交易返回信息", "RETURN:" + reply.getRetCode() + "|ERROR:" + reply.getLastErr());
                return null;
            }
            log("账户余额查询", "交易返回报文", result);
            return reply;
        }

        /// <summary>
        /// 订单推送
        /// </summary>
        /// <returns></returns>
        public BOCOMB2COPReply createPreOrder(PreOrder order)
        {
            BOCOMB2COPRequest req = new BOCOMB2COPRequest();
            req.addParam("interfaceVersion", order.getElement("interfaceVersion"));
            req.addParam("merID", order.getElement("merID"));
            req.addParam("orderID", order.getElement("orderID"));
            req.addParam("orderDate", order.getElement("orderDate"));
            req.addParam("orderTime", order.getElement("orderTime"));
            req.addParam("tranType", order.getElement("tranType"));
            req.addParam("amount", order.getElement("amount"));
            req.addParam("curType", order.getElement("curType"));
            req.addParam("orderContent", order.getElement("orderContent"));
            req.addParam("orderMono", order.getElement("orderMono"));
            req.addParam("phone", order.getElement("phone"));
            req.addParam("period", order.getElement("period"));
            req.addParam("phdFlag", order.getElement("phdFlag"));
            req.addParam("notifyType", order.getElement("notifyType"));
            req.addParam("merURL", order.getElement("merURL"));
            req.addParam("goodsURL", order.getElement("goodsURL"));
            req.addParam("jumpSeconds", order.getElement("jumpSeconds"));
            req.addParam("payBatchNo", order.getElement("payBatchNo"));
            req.addParam("proxyMerName", order.getElement("proxyMerName"));
            req.addParam("proxyMerType", order.getElement("proxyMerType"));
            req.addParam("proxyMerCredentials", order.getElement("proxyMerCredentials"));
            req.addParam("netType", order.getElement("netType"));
            req.setOpName("cb2210_create_orderOp");

            string req_str = req.getXML();

            if (req_str == null)
            {
                lastErr = "请求数据组包错误";
                log("生成预订单", "交易请求信息", "请求数据组包错误");
                return null;
            }

            log("生成预订单", "交易请求报文", req_str);

            // This operation uses the same error handling as queryAccountBalance. A transport or
            // signature failure and a reply that fails to parse both end in a null return.
            string result = executeOperation("cb2210_create_orderOp", req_str);
            if (result == null)
            {
                log("生成预订单", "交易返回信息", "ERROR:" + lastErr);
                return null;
            }

            BOCOMB2COPReply reply = new BOCOMB2COPReply();
            int ret = reply.parseXML(result);
            if (ret != 0)
            {
                lastErr = reply.getLastErr();
                log("生成预订单", "交易返回信息", "RETURN:" + reply.getRetCode() + "|ERROR:" + reply.getLastErr());
                return null;
            }
            log("生成预订单", "交易返回报文", result);
            return reply;
        }

        /// <summary>
        /// 批量订单查询
        /// </summary>
        /// <param name="orders"></param>
        /// <returns></returns>
        public BOCOMB2COPReply queryOrder(string orders)
        {
            // Order identifiers arrive as one '|'-separated string. Null, empty or whitespace-only
            // input is rejected before any request is built.
            if (orders == null || orders.Trim().Length == 0)
            {
                lastErr = "查询订单信息不能为空";
                log("批量订单查询", "交易请求信息", "查询订单信息不能为空");
                return null;
            }

            // The count comes from Split, so empty pieces count too: "A|B|C" gives 3, and "A|B|"
            // also gives 3. The count is sent as the number parameter.
            String[] ss = orders.Split('|');
            int num = ss.Length;
            // Exactly 20 pieces are accepted; 21 or more are rejected locally without contacting
            // the server.
            if (num > 20)
            {
                lastErr = "一次查询订单信息数请不要超过20笔";
                log("批量订单查询", "交易请求信息", "一次查询订单信息数请不要超过20笔");
                return null;
            }

            BOCOMB2COPRequest req = new BOCOMB2COPRequest();
            req.addParam("merchantID", FENROFENSettings.MerchantID);
            req.addParam("number", num + "");
            // detail is always sent as "1"; the orders string is forwarded unchanged, separators
            // included.
            req.addParam("detail", "1");
            req.addParam("orders", orders);
            req.setOpName("cb2202_queryOrderOp");

            string req_str = req.getXML();

            if (req_str == null)
            {
                lastErr = "请求数据组包错误";
                log("批量订单查询", "交易请求信息", "请求数据组包错误");
                return null;
            }

            log("批量订单查询", "交易请求报文", req_str);

            string result = executeOperation("cb2202_queryOrderOp", req_str);
            if (result == null)
            {
                log("批量订单查询", "交易返回信息", "ERROR:" + lastErr);
                return null;
            }

            BOCOMB2COPReply reply = new BOCOMB2COPReply();
            int ret = reply.parseXML(result);
            if (ret != 0)
            {
                lastErr = reply.getLastErr();
                log("批量订单查询", "交易返回信息", "RETURN:" + reply.getRetCode() + "|ERROR:" + reply.getLastErr());
                return null;
            }
            log("批量订单查询", "交易返回报文", result);
            return reply;
        }

        /// <summary>
        /// 当月订单查询
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="begindex"></param>
        /// <param name="begorder"></param>
        /// <param name="endorder"></param>
        /// <param name="sortField"></param>
        /// <param name="sortOrder"></param>
        public BOCOMB2COPReply queryCurOrder(String beg, String end, String flag, String begindex,
                                              String begorder, String endorder, String sortField, String sortOrder)
        {
            // The time range goes out as beginTime/endTime, unlike queryHistoryOrder, which sends
            // beginDate/endDate. All arguments are passed through without checks, and a null
            // argument becomes an empty element.
            BOCOMB2COPRequest req = new BOCOMB2COPRequest();
            req.addParam("merchantID", FENROFENSettings.MerchantID);
            req.addParam("beginTime", beg);
            req.addParam("endTime", end);
            req.addParam("flag", flag);
            req.addParam("beginIndex", begindex);
            req.addParam("beginOrder", begorder);
            req.addParam("endOrder", endorder);
            req.addParam("sortField", sortField);
            req.addParam("sortOrder", sortOrder);
            req.setOpName("cb2203_queryCurOrderOp");

            string req_str = req.getXML();

            if (req_str == null)
            {
                lastErr = "请求数据组包错误";
                log("当批订单查询", "交易请求信息", "请求数据组包错误");
                return null;
            }

            log("当批订单查询", "交易请求报文", req_str);

            // The log labels in this method use their own operation name and do not match the doc
            // summary's name.
            string result = executeOperation("cb2203_queryCurOrderOp", req_str);
            if (result == null)
            {
                log("当批订单查询", "交易返回信息", "ERROR:" + lastErr);
                return null;
            }

            BOCOMB2COPReply reply = new BOCOMB2COPReply();
            int ret = reply.parseXML(result);
            if (ret != 0)
            {
                lastErr = reply.getLastErr();
                log("当批订单查询", "交易返回信息", "RETURN:" + reply.getRetCode() + "|ERROR:" + reply.getLastErr());
                return null;
            }
            log("当批订单查询", "交易返回报文", result);
            return reply;
        }

        /// <summary>
        /// 历史订单查询
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="begindex"></param>
        /// <param name="begorder"></param>
        /// <param name="endorder"></param>
        /// <param name="sortField"></param>
        /// <param name="sortOrder"></param>
        public BOCOMB2COPReply queryHistoryOrder(String beg, String end, String flag, String begindex,
                                        String begorder, String endorder, String sortField, String sortOrder)
        {
            // Same parameter list as queryCurOrder, but the range is sent as beginDate/endDate and
            // the operation name is cb2204_queryHistoryOrderOp.
            BOCOMB2COPRequest req = new BOCOMB2COPRequest();
            req.addParam("merchantID", FENROFENSettings.MerchantID);
            req.addParam("beginDate", beg);
            req.addParam("endDate", end);
            req.addParam("flag", flag);
            req.addParam("beginIndex", begindex);
            req.addParam("beginOrder", begorder);
            req.addParam("endOrder", endorder);
            req.addParam("sortField", sortField);
            req.addParam("sortOrder", sortOrder);
            req.setOpName("cb2204_queryHistoryOrderOp");

            string req_str = req.getXML();

            if (req_str == null)
            {
                lastErr = "请求数据组包错误";
                log("历史订单查询", "交易请求信息", "请求数据组包错误");
                return null;
            }

            log("历史订单查询", "交易请求报文", req_str);

            string result = executeOperation("cb2204_queryHistoryOrderOp", req_str);
            if (result == null)
            {
                log("历史订单查询", "交易返回信息", "ERROR:" + lastErr);
                return null;
            }

            BOCOMB2COPReply reply = new BOCOMB2COPReply();
            int ret = reply.parseXML(result);
            if (ret != 0)
            {
                lastErr = reply.getLastErr();
                log("历史订单查询", "交易返回信息", "RETURN:" + reply.getRetCode() + "|ERROR:" + reply.getLastErr());
                return null;
            }
            log("历史订单查询", "交易返回报文", result);
            return reply;
        }

        /// <summary>
        /// 退款明细查询
        /// </summary>
        /// <param name="beg"></param>
        /// <param name="end"></param>
        /// <param name="refundType"></param>
        /// <param name="order"></param>
        /// <param name="flag"></param>
        /// <param name="begIndex"></param>
        /// <returns></returns>
        public BOCOMB2COPReply queryRefund(String beg, String end, String refundType, String order, String flag, String begIndex)
        {
            // The flag argument is sent under the element name state, not flag. Parameter order
            // here sets the element order in the request.
            BOCOMB2COPRequest req = new BOCOMB2COPRequest();
            req.addParam("merchantID", FENROFENSettings.MerchantID);
            req.addParam("beginDate", beg);
            req.addParam("endDate", end);
            req.addParam("refundType", refundType);
            req.addParam("order", order);
            req.addParam("state", flag);
            req.addParam("beginIndex", begIndex);

            req.setOpName("cb2205_queryRefundOp");

            string req_str = req.getXML();

            if (req_str == null)
            {
                lastErr = "请求数据组包错误";
                log("退款明细查询", "交易请求信息", "请求数据组包错误");
                return null;
            }

            log("退款明细查询", "交易请求报文", req_str);

            string result = executeOperation("cb2205_queryRefundOp", req_str);
            if (result == null)
            {
                log("退款明细查询", "交易返回信息", "ERROR:" + lastErr);
                return null;
            }

            BOCOMB2COPReply reply = new BOCOMB2COPReply();
            int ret = reply.parseXML(result);
            if (ret != 0)
            {
                lastErr = reply.getLastErr();
                log("退款明细查询", "交易返回信息", "RETURN:" + reply.getRetCode() + "|ERROR:" + reply.getLastErr());
                return null;
            }
            log("退款明细查询", "交易返回报文", result);
            return reply;
        }

        /// <summary>
        /// 退款录入
        /// </summary>
        /// <param name="opr"></param>
        /// <param name="order"></param>
        /// <param name="date"></param>
        /// <param name="amount"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        public BOCOMB2COPReply refund(String opr, String order, String date, String amount, String comment)
        {
            // Sends operator, order, date, amount and comment as given. The amount is a string and
            // is not checked or formatted here.
            BOCOMB2COPRequest req = new BOCOMB2COPRequest();
            req.addParam("merchantID", FENROFENSettings.MerchantID);
            req.addParam("operator", opr);
            req.addParam("order", order);
            req.addParam("date", date);
            req.addParam("amount", amount);
            req.addParam("comment", comment);
            req.setOpName("cb2206_RefundOp");

            string req_str = req.getXML();

            if (req_str == null)
            {
                lastErr = "请求数据组包错误";
                log("退款录入", "交易请求信息", "请求数据组包错误");
                return null;
            }

            log("退款录入", "交易请求报文", req_str);

            // refund and directRefund build identical parameter lists and differ only in the
            // operation name sent to the server.
            string result = executeOperation("cb2206_RefundOp", req_str);
            if (result == null)
            {
                log("退款录入", "交易返回信息", "ERROR:" + lastErr);
                return null;
            }

            BOCOMB2COPReply reply = new BOCOMB2COPReply();
            int ret = reply.parseXML(result);
            if (ret != 0)
            {
                lastErr = reply.getLastErr();
                log("退款录入", "交易返回信息", "RETURN:" + reply.getRetCode() + "|ERROR:" + reply.getLastErr());
                return null;
            }
            log("退款录入", "交易返回报文", result);
            return reply;
        }

        /// <summary>
        /// 直接退款
        /// </summary>
        /// <param name="opr"></param>
        /// <param name="order"></param>
        /// <param name="date"></param>
        /// <param name="amount"></param>
        /// <param name="comment"></param>
        public BOCOMB2COPReply directRefund(String opr, String order, String date, String amount, String comment)
        {
            // Same parameters as refund, but dispatched as cb2212_DirectRefundOp.
            BOCOMB2COPRequest req = new BOCOMB2COPRequest();
            req.addParam("merchantID", FENROFENSettings.MerchantID);
            req.addParam("operator", opr);
            req.addParam("order", order);
            req.addParam("date", date);
            req.addParam("amount", amount);
            req.addParam("comment", comment);
            req.setOpName("cb2212_DirectRefundOp");

            string req_str = req.getXML();

            if (req_str == null)
            {
                lastErr = "请求数据组包错误";
                log("直接退款", "交易请求信息", "请求数据组包错误");
                return null;
            }

            log("直接退款", "交易请求报文", req_str);

            string result = executeOperation("cb2212_DirectRefundOp", req_str);
            if (result == null)
            {
                log("直接退款", "交易返回信息", "ERROR:" + lastErr);
                return null;
            }

            BOCOMB2COPReply reply = new BOCOMB2COPReply();
            int ret = reply.parseXML(result);
            if (ret != 0)
            {
                lastErr = reply.getLastErr();
                log("直接退款", "交易返回信息", "RETURN:" + reply.getRetCode() + "|ERROR:" + reply.getLastErr());
                return null;
            }
            log("直接退款", "交易返回报文", result);
            return reply;
        }

        /// <summary>
        /// 客户身份验证
        /// </summary>
        /// <param name="cardNo"></param>
        /// <param name="custName"></param>
        /// <param name="certType"></param>
        /// <param name="certNo"></param>
        public BOCOMB2COPReply verifyCustID(String cardNo, String custName, String certType, String certNo)
        {
            // Forwards the card and identity fields as given. Their values go into the request log
            // below in plain text, as part of the serialized XML, whenever logging is enabled.
            BOCOMB2COPRequest req = new BOCOMB2COPRequest();
            req.addParam("merchantID", FENROFENSettings.MerchantID);
            req.addParam("cardNo", cardNo);
            req.addParam("custName", custName);
            req.addParam("certType", certType);
            req.addParam("certNo", certNo);
            req.setOpName("cb2208_verifyCustIDOp");

            string req_str = req.getXML();

            if (req_str == null)
            {
                lastErr = "请求数据组包错误";
                log("客户身份验证", "交易请求信息", "请求数据组包错误");
                return null;
            }

            log("客户身份验证", "交易请求报文", req_str);

            string result = executeOperation("cb2208_verifyCustIDOp", req_str);
            if (result == null)
            {
                log("客户身份验证", "交易返回信息", "ERROR:" + lastErr);
                return null;
            }

            BOCOMB2COPReply reply = new BOCOMB2COPReply();
            int ret = reply.parseXML(result);
            if (ret != 0)
            {
                lastErr = reply.getLastErr();
                log("客户身份验证", "交易返回信息", "RETURN:" + reply.getRetCode() + "|ERROR:" + reply.getLastErr());
                return null;
            }
            log("客户身份验证", "交易返回报文", result);
            return reply;
        }
        /// <summary>
        /// 结算明细下载
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public BOCOMB2COPReply downLoadSettlement(String date)
        {
            // Beyond the usual pipeline, a successful reply ("0" return code) has its
            // settlementFile value written to disk. Any other return code returns the reply
            // without writing a file.
            String Filename = "";
            BOCOMB2COPRequest req = new BOCOMB2COPRequest();
            req.addParam("merchantID", FENROFENSettings.MerchantID);
            req.addParam("date", date);
            req.setOpName("cb2207_downLoadSettlementOp");

            string req_str = req.getXML();

            if (req_str == null)
            {
                lastErr = "请求数据组包错误";
                log("结算明细下载", "交易请求信息", "请求数据组包错误");
                return null;
            }
            log("结算明细下载", "交易请求报文", req_str);

            string result = executeOperation("cb2207_downLoadSettlementOp", req_str);
            if (result == null)
            {
                log("结算明细下载", "交易返回信息", "ERROR:" + lastErr);
                return null;
            }

            BOCOMB2COPReply reply = new BOCOMB2COPReply();
            int ret = reply.parseXML(result);
            if (ret != 0)
            {
                lastErr = reply.getLastErr();
                log("结算明细下载", "交易返回信息", "RETURN:" + reply.getRetCode() + "|ERROR:" + reply.getLastErr());
                return null;
            }

            // The retCode check is a string comparison, so only the exact text "0" triggers the
            // file write.
            if ("0".Equals(reply.getRetCode()))
            {
                OpResult opResult = reply.getOpResult();
                NamedValue file = null;
                // Takes the first entry named settlementFile; later entries with the same name are
                // ignored.
                for (int i = 0; i < opResult.getNamedValueNum(); i++)
                {
                    NamedValue nv = opResult.getNamedValue(i);
                    if ("settlementFile".Equals(nv.name))
                    {
                        file = nv;
                        break;
                    }
                }
                // This failure returns null without writing a log line, unlike the other error
                // paths.
                if (file == null)
                {
                    lastErr = "没有找到结算文件内容";
                    return null;
                }
                // The path is SettlementFilePath plus "//FENROFEN_B2C_Settlement_" plus the date
                // argument. For example, "out" and "X" give "out//FENROFEN_B2C_Settlement_X".
                Filename = FENROFENSettings.SettlementFilePath;
                Filename += "//FENROFEN_B2C_Settlement_";
                Filename += date;
                // CreateText overwrites an existing file of the same name. The "{0} " format
                // writes the content followed by one space and a line break.
                using (StreamWriter sw1 = System.IO.File.CreateText(Filename))
                {
                    sw1.WriteLine("{0} ", file.value);
                    sw1.Close();
                }
            }
            return reply;
        }

        /// <summary>
        /// 执行网上支付交易
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="reqData"></param>
        /// <returns></returns>
        public string executeOperation(string opName, string reqData)
        {
            // Both the request and the response are handled as GBK text: the URL-encoded request,
            // the signed bytes and the verified bytes all use this encoding, so the merchant side
            // and the server must agree on it.
            Encoding code = Encoding.GetEncoding("GBK");
            string repContent = null;
            if (FENROFENSettings.isAPIInitialize == false)
            {
                this.lastErr = "Bocomm API组件未初始化或初始化失败，请重新初始化";
                return null;
            }
            Console.WriteLine(FENROFENSettings.ApiURL);
            // The operation name goes into the query string unencoded, and reqData goes in
            // URL-encoded as GBK; signData is appended after signing.
            String reqUrl = FENROFENSettings.ApiURL + "?dse_operationName=" + opName;
            reqUrl = reqUrl + "&reqData=" + HttpUtility.UrlEncode(reqData, code);

            // UseSSL is read only when the connection is first created, so later changes to the
            // setting do not affect this client.
            if (connection == null)
            {
                connection = new FENROFENConnection(FENROFENSettings.UseSSL);
            }
            //request to sign client
            StringBuilder erp = new StringBuilder(3000);
            byte[] reqBytes = code.GetBytes(reqData);
            // Signs the exact GBK bytes that were URL-encoded above, so the server can verify
            // against the reqData it decodes. The 3000-character builder and the 3000 length
            // argument must stay in step.
            int ret = FENROFENClient.sign_detachsign(reqBytes, reqBytes.Length, 3, erp, 3000);
            if (ret != 0)
            {
                this.lastErr = "商户端签名失败";
                return null;
            }

            string signBuf = erp.ToString();
            // Carriage returns and line feeds in the signature text become spaces before it is
            // URL-encoded into signData.
            signBuf = signBuf.Replace('\r', ' ');
            signBuf = signBuf.Replace('\n', ' ');
            reqUrl = reqUrl + "&signData=" + HttpUtility.UrlEncode(signBuf, code);
            repContent = connection.sendAndReceive(reqUrl);
            if (repContent == null)
            {
                this.lastErr = "通讯异常!";
                return null;
            }
            repContent.Replace('\r', ' ');
            repContent.Replace('\n', ' ');
            repContent = repContent.Trim();
            // The signed region runs from the first "<opRep>" to the last "</opRep>". The check
            // also rejects a closing tag that appears before the opening one.
            int begin = repContent.IndexOf("<opRep>");
            int end = repContent.LastIndexOf("</opRep>");
            if (begin < 0 || end < begin)
            {
                this.lastErr = "XML包格式错:找不到节点opRep";
                return null;
            }
            // The added 8 is the length of "</opRep>", so the slice includes the closing tag. With
            // begin 10 and end 50, it takes 48 characters, indices 10 to 57.
            string src = repContent.Substring(begin, end - begin + 8).Trim();
            Console.WriteLine("repContent=" + repContent);
            begin = repContent.IndexOf("<signData>");
            end = repContent.IndexOf("</signData>");
            if (begin < 0 || end < begin)
            {
                this.lastErr = "XML包格式错:找不到节点signData";
                return null;
            }
            // Adding 10 skips the "<signData>" tag (10 characters), and the length end - begin -
            // 10 leaves only the text between the tags. Unlike opRep, the first closing tag is
            // used here.
            signBuf = repContent.Substring(begin + 10, end - begin - 10).Trim();

            Console.WriteLine("********src=" + src);
            Console.WriteLine("********sign=" + signBuf);
            byte[] org = Encoding.GetEncoding("GBK").GetBytes(src);
            byte[] sign = Encoding.GetEncoding("GBK").GetBytes(signBuf);
            // The bank signature is checked over the GBK bytes of the extracted opRep text,
            // closing tag included. Any nonzero code is logged and rejects the whole response.
            ret = FENROFENClient.sign_detachverify(org, org.Length, sign, sign.Length, null, 0, null, 0);
            if (ret != 0)
            {
                this.lastErr = "验证银行签名失败";
                log("验证银行签名失败", "交易返回信息", "" + ret);
                Console.WriteLine("验证银行签名失败" + ret);
                return null;
            }
            Console.WriteLine("验签成功");
            // Only responses whose signature verified are kept for GetResultValueByName. The full
            // response, not just the opRep block, is what callers receive.
            lastRepContent = repContent;
            return repContent;
        }

        /// <summary>
        /// Signs arbitrary text the same way executeOperation signs requests: GBK bytes with a
        /// 3000-character buffer. It returns the signature text without the CR/LF replacement done
        /// there, or null with lastErr set.
        /// </summary>
        public string detachSign(string org)
        {
            StringBuilder erp = new StringBuilder(3000);
            byte[] src = Encoding.GetEncoding("GBK").GetBytes(org);
            int ret = FENROFENClient.sign_detachsign(src, src.Length, 3, erp, 3000);
            if (ret != 0)
            {
                lastErr = "商户端签名失败";
                return null;
            }
            return erp.ToString();
        }

        /// <summary>
        /// Returns the native verification code directly (0 means verified) and does not set
        /// lastErr.
        /// </summary>
        public int detachVerify(string org, string signBuf)
        {
            byte[] orgb = Encoding.GetEncoding("GBK").GetBytes(org);
            byte[] sign = Encoding.GetEncoding("GBK").GetBytes(signBuf);

            return FENROFENClient.sign_detachverify(orgb, orgb.Length, sign, sign.Length, null, 0, null, 0);
        }
        /// <summary>
        /// 取最近一次交易返回结果opResult中的值
        /// </summary>
        public String GetResultValueByName(String name)
        {
            // Reparses the last verified response on every call and ignores the parse result, so a
            // name missing from opResult gives "". Before any successful operation it also gives
            // "".
            if (lastRepContent == null)
            {
                return "";
            }
            BOCOMB2COPReply reply = new BOCOMB2COPReply();
            reply.parseXML(lastRepContent);
            return reply.getOpResult().getValueByName(name);
        }

        /// <summary>
        /// 创建log
        /// </summary>
        /// <param name="dealName"></param>
        /// <param name="action"></param>
        /// <param name="msg"></param>
        private void log(string dealName, string action, string msg)
        {
            // Does nothing unless EnableLog is set; otherwise it writes one line: operation name,
            // action and message joined by spaces.
            if (!FENROFENSettings.EnableLog)
            {
                return;
            }

            // An existing log file is appended to; a missing one is created. Either way, exactly
            // one line is written per call.
            if (File.Exists(FENROFENSettings.LogPath))
            {
                using (StreamWriter w = File.AppendText(FENROFENSettings.LogPath))
                {
                    Log(dealName + " " + action + " " + msg, w);
                    w.Close();
                }
            }
            else
            {
                using (StreamWriter w = File.CreateText(FENROFENSettings.LogPath))
                {
                    Log(dealName + " " + action + " " + msg, w);
                    w.Close();
                }
            }
        }
        /// <summary>
        /// Each line starts with the short date and the long time, then the message; the flush
        /// pushes the line out even before the writer is disposed.
        /// </summary>
        public static void Log(String logMessage, TextWriter w)
        {
            w.WriteLine("{0} {1} {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), logMessage);
            w.Flush();
        }
        /// <summary>
        /// Echoes every remaining line of the reader to the console, then closes the reader, so the
        /// caller must not use it afterwards.
        /// </summary>
        public static void DumpLog(StreamReader r)
        {
            String line;
            while ((line = r.ReadLine()) != null)
            {
                Console.WriteLine(line);
            }
            r.Close();
        }
    }
}

namespace DRAVIREN
{
    /// <summary>
    /// Holds order fields by name for createPreOrder, which reads a fixed set of keys from it.
    /// </summary>
    public class PreOrder
    {
        private Hashtable order;

        public PreOrder()
        {
            order = new Hashtable();
            // These defaults are present from construction; setElement can overwrite them, since
            // it assigns through the indexer instead of calling Add.
            order.Add("interfaceVersion", "1.0.0.0");
            order.Add("tranType", "0");

        }
        public void setElement(string name, string value)
        {
            // Setting an existing name replaces its value; a null value is stored and later reads
            // back as null.
            order[name] = value;
        }

        public string getElement(string name)
        {
            // A name never set returns null, which the request builder serializes as an empty
            // element.
            return (string)order[name];
        }
    }
}

namespace DRAVIREN
{
    /// <summary>
    /// B2CRequest 的摘要说明。
    /// </summary>
    public class BOCOMB2COPRequest
    {
        /// <summary>
        /// Parameters in insertion order. Names are not checked for duplicates, so adding the same
        /// name twice emits two elements.
        /// </summary>
        private System.Collections.ArrayList parts;//采用动态数组保存参数列表

        private string opName;

        public BOCOMB2COPRequest()
        {
            parts = new System.Collections.ArrayList();
        }

        public void setOpName(string name)
        {
            this.opName = name;
        }

        /// <summary>
        /// The value may be null; it is stored and only escaped when the XML is built.
        /// </summary>
        public void addParam(string paramName, string paramValue)
        {
            parts.Add(new NamedValue(paramName, paramValue));
        }

        public string getXML()
        {
            // Without an operation name there is nothing to send, so getXML returns null, and
            // every caller treats null as a packing error.
            if (this.opName == null)
            {
                return null;
            }
            return createRequestXML(this.opName, this.parts);
        }

        private string createRequestXML(String opN, ArrayList pas)
        {
            StringBuilder sb = new StringBuilder();
            // The layout is the gb2312 declaration, then <BOCOMB2C>, which holds <opName> and a
            // <reqParam> with one child element per parameter.
            sb.Append("<?xml version=\"1.0\" encoding=\"gb2312\"?>");
            sb.Append("<BOCOMB2C>");
            sb.Append("<opName>" + opN + "</opName>");
            sb.Append("<reqParam>");

            for (int i = 0; i < pas.Count; i++)
            {
                NamedValue nv = (NamedValue)pas[i];
                // Values are XML-escaped but names are inserted as given, so names must already be
                // valid element names. SecurityElement.Escape returns null for a null value, and
                // concatenating null gives an empty element such as <settAccount></settAccount>.
                sb.Append("<" + nv.name + ">" + System.Security.SecurityElement.Escape(nv.value) + "</" + nv.name + ">");
            }

            sb.Append("</reqParam>");
            sb.Append("</BOCOMB2C>");
            return sb.ToString();
        }
    }
}
