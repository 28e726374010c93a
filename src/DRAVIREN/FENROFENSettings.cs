/*
 * Loads connection, logging and certificate settings from an XML file into static fields that the
 * rest of the client reads. It also offers two helpers for writing log entries and echoing log
 * text. parseXML takes each setting from the first element with that tag anywhere in the document.
 * Every tag except ShortPayURL must exist, because a missing one makes Item(0) null and the
 * InnerText access then throws. The values are static, so they persist across instances and the
 * last file parsed wins.
 */
using System;
using System.Xml;
using System.IO;

    namespace DRAVIREN
    {
        public class FENROFENSettings
        {
            public static String ApiURL;
            /// <summary>
            /// UseSSL is derived from ApiURL in parseXML, not read from its own element.
            /// </summary>
            public static bool UseSSL = false;
            bool ApiURL_node_exsist = false;

            public static String OrderURL;
            public static String ShortPayURL;
            bool OrderURL_node_exsist = false;

            public static String MerchantID;

            public static bool EnableLog;
            bool EnableLog_node_exsist = false;

            public static String LogPath;
            public static String B2C_LOG_FILE_NAME = "BOCOMB2CAPILog.log";
            public static String B2B_LOG_FILE_NAME = "BOCOMB2BAPILog.log";
            bool LogPath_node_exist = false;

            public static String SettlementFilePath;
            bool SettlementFilePath_node_exsist = false;

            public static String MerchantCertDN;
            String lastErr;

            public static String MerchantCertFilePath;
            public static String MerchantCertFileName;
            bool MerchantCertFile_node_exsist = false;

            public static String MerchantCertPassword;
            bool MerchantCertPassword_node_exsist = false;

            public static String RootCertFile;
            public static bool isAPIInitialize;
            bool RootCertFile_node_exsist = false;

            public static bool BOCOMB2C_node_exsist = false;


            public int parseXML(String xmlFile)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlFile);

                FENROFENSettings.ApiURL = doc.GetElementsByTagName(
                    "ApiURL").Item(0).InnerText;

                // Any occurrence of https in the URL turns SSL on. A value starting with https
                // gives true, and one starting with plain http gives false.
                UseSSL = ApiURL.IndexOf("https") >= 0;

                FENROFENSettings.OrderURL = doc.GetElementsByTagName(
                    "OrderURL").Item(0).InnerText;

                XmlNodeList backOrderUrl = doc.GetElementsByTagName(
                    "ShortPayURL");

                // ShortPayURL is optional. When it is absent, a message is printed and the earlier
                // static value stays.
                if (backOrderUrl == null || backOrderUrl.Item(0) == null)
                {
                    System.Console.WriteLine("shortPayUrl不存在");
                }
                else
                {
                    FENROFENSettings.ShortPayURL = backOrderUrl.Item(0).InnerText;
                }


                String ss = doc.GetElementsByTagName("EnableLog").Item(0).InnerText;
                // Only the exact lowercase strings true and false change EnableLog. Any other
                // text, such as True, leaves its earlier value, which is false by default for a
                // static bool.
                if (ss != null && "true".Equals(ss))
                {
                    FENROFENSettings.EnableLog = true;
                }
                else if (ss != null && "false".Equals(ss))
                {
                    FENROFENSettings.EnableLog = false;
                }
                else
                {

                }


                // The B2C log file name is appended after a backslash, so LogPath holds a file
                // path rather than a directory. A configured directory that already ends in a
                // backslash gets a doubled one.
                FENROFENSettings.LogPath = doc.GetElementsByTagName("LogPath").Item(0).InnerText + "\\" + B2C_LOG_FILE_NAME;
                FENROFENSettings.SettlementFilePath = doc.GetElementsByTagName("SettlementFilePath").Item(0).InnerText;
                FENROFENSettings.MerchantCertFilePath = doc.GetElementsByTagName("MerchantCertFile").Item(0).InnerText;
                FENROFENSettings.MerchantCertPassword = doc.GetElementsByTagName("MerchantCertPassword").Item(0).InnerText;
                FENROFENSettings.RootCertFile = doc.GetElementsByTagName("RootCertFile").Item(0).InnerText;

                return 0;
            }

            /// <summary>
            /// Writes one entry: a header with the current time and date, then the message, then a
            /// dashed separator. Flushing sends each entry on to the writer's target immediately.
            /// </summary>
            public static void Log(String logMessage, TextWriter w)
            {
                w.Write("\r\nLog Entry : ");
                w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(),
                    DateTime.Now.ToLongDateString());
                w.WriteLine("  :");
                w.WriteLine("  :{0}", logMessage);
                w.WriteLine("-------------------------------");

                // Update the underlying file.
                w.Flush();
            }

            /// <summary>
            /// Echoes every remaining line to the console and then closes the reader, so the caller
            /// cannot use it again.
            /// </summary>
            public static void DumpLog(StreamReader r)
            {
                // While not at the end of the file, read and write lines.
                String line;
                while ((line = r.ReadLine()) != null)
                {
                    Console.WriteLine(line);
                }
                r.Close();
            }
        }
    }
