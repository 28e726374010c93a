/*
 * Runs one of five console samples against the merchant payment client. Each sample creates a new
 * FENROFENClient, calls initialize on it with the shared settings path, sends one request and
 * prints fields from the returned BOCOMB2COPReply. Main may replace the static settingsFile from
 * the arguments before choosing a sample, so every sample reads the same file. The three query
 * samples read replies the same way: a total count from the single OpResult, then one record per
 * OpResultSet entry, looked up by index and field name. NamedValue is the name/value pair that the
 * parsed results hold.
 */
using System;

    namespace DRAVIREN
    {
        /// <summary>
        /// Holds one element name and its text. retriveOpResult creates one for each child element
        /// of a result node, with an empty value when the element has no content.
        /// </summary>
        public class NamedValue
        {
            public String name;
            public String value;

            public NamedValue(String nm, String va)
            {
                name = nm;
                value = va;
            }
        }


        public class Test
        {
            /// <summary>
            /// This field is static so that Main can overwrite it from args[0] before any sample
            /// runs. Each sample then passes it to initialize.
            /// </summary>
            private static String settingsFile = "C:\\bocomm\\ini\\B2CMerchant.xml";

            /// <summary>
            /// Reads four fields from one OpResult. getOpResult returns the same object on each
            /// call, so the four lookups all query the same parsed record.
            /// </summary>
            private static void queryAccountBalance()
            {
                FENROFENClient b2c = new FENROFENClient();

                b2c.initialize(settingsFile);

                // A BOCOMB2COPReply starts with an empty OpResult from its constructor. parseXML
                // replaces that result only when an opResult element is present, so a missing
                // field here is looked up in an empty result rather than through a null reference.
                BOCOMB2COPReply reply = b2c.queryAccountBalance();

                Console.WriteLine("settAccount=" +
                    reply.getOpResult().getValueByName("settAccount"));
                Console.WriteLine("accountName=" +
                    reply.getOpResult().getValueByName("accountName"));
                Console.WriteLine("currBalance=" +
                    reply.getOpResult().getValueByName("currBalance"));
                Console.WriteLine("validBalance=" +
                    reply.getOpResult().getValueByName("validBalance"));
            }

            /// <summary>
            /// Fills a PreOrder one named element at a time, sends it with createPreOrder and
            /// prints only the return code and error message.
            /// </summary>
            private static void createOrder()
            {
                FENROFENClient b2c = new FENROFENClient();

                b2c.initialize(settingsFile);

                PreOrder preOrder = new PreOrder();

                preOrder.setElement("interfaceVersion", "1.0.0.0");
                // MerchantID is set by initialize from the merchant certificate's DN.
                preOrder.setElement("merID", FENROFENSettings.MerchantID);
                // The order number, date and time are fixed strings, so every run of this sample
                // sends the same order identity.
                preOrder.setElement("orderID", "10000001");
                // The dates are eight digits and the times are six, here 20111009 and 093400.
                // period below uses fourteen digits, which reads as 20120101 followed by 111111.
                preOrder.setElement("orderDate", "20111009");
                preOrder.setElement("orderTime", "093400");
                preOrder.setElement("tranType", "0");
                preOrder.setElement("amount", "1.36");
                preOrder.setElement("curType", "CNY");
                // Optional fields are still set, with an empty string as the value, instead of
                // being left out of the PreOrder.
                preOrder.setElement("orderContent", "");
                preOrder.setElement("orderMono", "");
                preOrder.setElement("phone", "13900000000");
                preOrder.setElement("period", "20120101111111");
                preOrder.setElement("phdFlag", "");
                preOrder.setElement("notifyType", "1");
                preOrder.setElement("merURL", "");
                preOrder.setElement("goodsURL", "");
                preOrder.setElement("jumpSeconds", "");
                preOrder.setElement("payBatchNo", "");
                preOrder.setElement("proxyMerName", "");
                preOrder.setElement("proxyMerType", "");
                preOrder.setElement("proxyMerCredentials", "");
                preOrder.setElement("netType", "0");

                // Nothing is read from the reply's results. The sample shows only whether the
                // request was accepted.
                BOCOMB2COPReply reply = b2c.createPreOrder(preOrder);

                System.Console.WriteLine("code=" + reply.getRetCode());
                System.Console.WriteLine("msg=" + reply.getErrorMessage());
            }

            /// <summary>
            /// Passes eight positional strings. The first two are fourteen-digit timestamps,
            /// 20101010000000 and 20111009000000, and the rest go to queryCurOrder unchanged.
            /// </summary>
            private static void queryCurOrder()
            {
                FENROFENClient b2c = new FENROFENClient();
                b2c.initialize(settingsFile);

                BOCOMB2COPReply reply = b2c.queryCurOrder(
                    "20101010000000", "20111009000000", "0", "0", "", "", "1", "1");

                System.Console.WriteLine("code=" + reply.getRetCode());
                System.Console.WriteLine("msg=" + reply.getErrorMessage());

                int len = 0;
                int i = 0;

                // totalNumber comes from the flat OpResult, while the records come from the
                // OpResultSet. The two numbers are printed separately, labelled as the total
                // record count and the count returned in this reply.
                OpResult res = reply.getOpResult();
                String totalNumber = res.getValueByName("totalNumber");


                OpResultSet reps = reply.getOpResultSet();
                // getOpresultNum is the list count, which is 0 when the reply had no opResultSet
                // element. With len 0 the loop condition i <= -1 fails at once.
                len = reps.getOpresultNum();
                System.Console.WriteLine("总交易记录数:" + totalNumber);
                System.Console.WriteLine("本次返回记录数:" + len);

                // i runs from 0 to len - 1, so every index is in range and each lookup reaches a
                // stored record rather than the empty-string fallback.
                for (i = 0; i <= len - 1; i++)
                {
                    // Each field is fetched by name from record i and printed after a Chinese
                    // label. The labels are console text only.
                    String order = reps.getResultValueByName(i, "order");
                    System.Console.WriteLine("订单号:" + order);

                    String orderDate = reps.getResultValueByName(i, "orderDate");
                    System.Console.WriteLine("订单日期:" + orderDate);

                    String orderTime = reps.getResultValueByName(i, "orderTime");
                    System.Console.WriteLine("订单时间:" + orderTime);

                    String curType = reps.getResultValueByName(i, "curType");
                    System.Console.WriteLine("币种:" + curType);

                    String amount = reps.getResultValueByName(i, "amount");
                    System.Console.WriteLine("金额:" + amount);

                    String tranDate = reps.getResultValueByName(i, "tranDate");
                    System.Console.WriteLine("交易日期:" + tranDate);

                    String tranTime = reps.getResultValueByName(i, "tranTime");
                    System.Console.WriteLine("交易时间:" + tranTime);

                    String tranState = reps.getResultValueByName(i, "tranState");
                    System.Console.WriteLine("支付交易状态:" + tranState);

                    String orderState = reps.getResultValueByName(i, "orderState");
                    System.Console.WriteLine("订单状态:" + orderState);

                    String fee = reps.getResultValueByName(i, "fee");
                    System.Console.WriteLine("手续费:" + fee);

                    String bankSerialNo = reps.getResultValueByName(i, "bankSerialNo");
                    System.Console.WriteLine("银行流水号:" + bankSerialNo);

                    String bankBatNo = reps.getResultValueByName(i, "bankBatNo");
                    System.Console.WriteLine("银行批次号:" + bankBatNo);

                    String cardType = reps.getResultValueByName(i, "cardType");
                    System.Console.WriteLine("交易卡类型:" + cardType);

                    String merchantBatNo = reps.getResultValueByName(i, "merchantBatNo");
                    System.Console.WriteLine("商户批次号:" + merchantBatNo);

                    String merchantComment = reps.getResultValueByName(i, "merchantComment");
                    System.Console.WriteLine("商户备注:" + merchantComment);

                    String bankComment = reps.getResultValueByName(i, "bankComment");
                    // A row of asterisks marks the end of one record's output.
                    System.Console.WriteLine("****************************************************************************");
                }
            }

            /// <summary>
            /// Takes the same arguments and uses the same reading loop as queryCurOrder but calls
            /// queryHistoryOrder. A change to the printed fields has to be repeated in all three
            /// query samples.
            /// </summary>
            private static void queryHistoryOrder()
            {
                FENROFENClient b2c = new FENROFENClient();
                b2c.initialize(settingsFile);

                BOCOMB2COPReply reply = b2c.queryHistoryOrder(
                    "20101010000000", "20111009000000", "0", "0", "", "", "1", "1");

                System.Console.WriteLine("code=" + reply.getRetCode());
                System.Console.WriteLine("msg=" + reply.getErrorMessage());

                int len = 0;
                int i = 0;

                OpResult res = reply.getOpResult();
                String totalNumber = res.getValueByName("totalNumber");


                OpResultSet reps = reply.getOpResultSet();
                len = reps.getOpresultNum();
                System.Console.WriteLine("总交易记录数:" + totalNumber);
                System.Console.WriteLine("本次返回记录数:" + len);

                for (i = 0; i <= len - 1; i++)
                {
                    String order = reps.getResultValueByName(i, "order");
                    System.Console.WriteLine("订单号:" + order);

                    String orderDate = reps.getResultValueByName(i, "orderDate");
                    System.Console.WriteLine("订单日期:" + orderDate);

                    String orderTime = reps.getResultValueByName(i, "orderTime");
                    System.Console.WriteLine("订单时间:" + orderTime);

                    String curType = reps.getResultValueByName(i, "curType");
                    System.Console.WriteLine("币种:" + curType);

                    String amount = reps.getResultValueByName(i, "amount");
                    System.Console.WriteLine("金额:" + amount);

                    String tranDate = reps.getResultValueByName(i, "tranDate");
                    System.Console.WriteLine("交易日期:" + tranDate);

                    String tranTime = reps.getResultValueByName(i, "tranTime");
                    System.Console.WriteLine("交易时间:" + tranTime);

                    String tranState = reps.getResultValueByName(i, "tranState");
                    System.Console.WriteLine("支付交易状态:" + tranState);

                    String orderState = reps.getResultValueByName(i, "orderState");
                    System.Console.WriteLine("订单状态:" + orderState);

                    String fee = reps.getResultValueByName(i, "fee");
                    System.Console.WriteLine("手续费:" + fee);

                    String bankSerialNo = reps.getResultValueByName(i, "bankSerialNo");
                    System.Console.WriteLine("银行流水号:" + bankSerialNo);

                    String bankBatNo = reps.getResultValueByName(i, "bankBatNo");
                    System.Console.WriteLine("银行批次号:" + bankBatNo);

                    String cardType = reps.getResultValueByName(i, "cardType");
                    System.Console.WriteLine("交易卡类型:" + cardType);

                    String merchantBatNo = reps.getResultValueByName(i, "merchantBatNo");
                    System.Console.WriteLine("商户批次号:" + merchantBatNo);

                    String merchantComment = reps.getResultValueByName(i, "merchantComment");
                    System.Console.WriteLine("商户备注:" + merchantComment);

                    String bankComment = reps.getResultValueByName(i, "bankComment");
                    System.Console.WriteLine("****************************************************************************");
                }
            }

            /// <summary>
            /// Passes six strings. The first two are eight-digit dates, 20110101 and 20111010,
            /// unlike the fourteen-digit timestamps used by the order queries. The records are read
            /// with the same field names as in those queries.
            /// </summary>
            private static void queryRefund()
            {
                FENROFENClient b2c = new FENROFENClient();
                b2c.initialize(settingsFile);

                BOCOMB2COPReply reply = b2c.queryRefund(
                  "20110101", "20111010", "0", "", "0", "0");

                System.Console.WriteLine("code=" + reply.getRetCode());
                System.Console.WriteLine("msg=" + reply.getErrorMessage());

                int len = 0;
                int i = 0;

                OpResult res = reply.getOpResult();
                String totalNumber = res.getValueByName("totalNumber");


                OpResultSet reps = reply.getOpResultSet();
                // If no records come back, the total from OpResult is still printed and the loop
                // below does not run.
                len = reps.getOpresultNum();
                System.Console.WriteLine("总交易记录数:" + totalNumber);
                System.Console.WriteLine("本次返回记录数:" + len);

                for (i = 0; i <= len - 1; i++)
                {
                    String order = reps.getResultValueByName(i, "order");
                    System.Console.WriteLine("订单号:" + order);

                    String orderDate = reps.getResultValueByName(i, "orderDate");
                    System.Console.WriteLine("订单日期:" + orderDate);

                    String orderTime = reps.getResultValueByName(i, "orderTime");
                    System.Console.WriteLine("订单时间:" + orderTime);

                    String curType = reps.getResultValueByName(i, "curType");
                    System.Console.WriteLine("币种:" + curType);

                    String amount = reps.getResultValueByName(i, "amount");
                    System.Console.WriteLine("金额:" + amount);

                    String tranDate = reps.getResultValueByName(i, "tranDate");
                    System.Console.WriteLine("交易日期:" + tranDate);

                    String tranTime = reps.getResultValueByName(i, "tranTime");
                    System.Console.WriteLine("交易时间:" + tranTime);

                    String tranState = reps.getResultValueByName(i, "tranState");
                    System.Console.WriteLine("支付交易状态:" + tranState);

                    String orderState = reps.getResultValueByName(i, "orderState");
                    System.Console.WriteLine("订单状态:" + orderState);

                    String fee = reps.getResultValueByName(i, "fee");
                    System.Console.WriteLine("手续费:" + fee);

                    String bankSerialNo = reps.getResultValueByName(i, "bankSerialNo");
                    System.Console.WriteLine("银行流水号:" + bankSerialNo);

                    String bankBatNo = reps.getResultValueByName(i, "bankBatNo");
                    System.Console.WriteLine("银行批次号:" + bankBatNo);

                    String cardType = reps.getResultValueByName(i, "cardType");
                    System.Console.WriteLine("交易卡类型:" + cardType);

                    String merchantBatNo = reps.getResultValueByName(i, "merchantBatNo");
                    System.Console.WriteLine("商户批次号:" + merchantBatNo);

                    String merchantComment = reps.getResultValueByName(i, "merchantComment");
                    System.Console.WriteLine("商户备注:" + merchantComment);

                    String bankComment = reps.getResultValueByName(i, "bankComment");
                    System.Console.WriteLine("****************************************************************************");
                }

            }
            /// <summary>
            /// Optional arguments: the settings file and the name of the sample to run
            /// (queryAccountBalance, createOrder, queryCurOrder, queryHistoryOrder, queryRefund);
            /// the history order sample runs by default.
            /// </summary>
            static void Main(string[] args)
            {
                // The settings path is replaced before any sample is chosen, so a path given in
                // args[0] reaches every sample through the static field.
                if (args.Length > 0) settingsFile = args[0];
                // For example, the arguments a.xml and queryRefund load a.xml and run queryRefund.
                String sample = args.Length > 1 ? args[1] : "queryHistoryOrder";
                // The == operator on strings compares ordinally, so a sample name must match case
                // exactly. An unmatched name only prints a message and sends nothing.
                if (sample == "queryAccountBalance") queryAccountBalance();
                else if (sample == "createOrder") createOrder();
                else if (sample == "queryCurOrder") queryCurOrder();
                else if (sample == "queryHistoryOrder") queryHistoryOrder();
                else if (sample == "queryRefund") queryRefund();
                else Console.WriteLine("未知示例:" + sample);
            }
        }
    }
