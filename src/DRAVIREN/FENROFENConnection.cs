/*
 * Fetches a URL with an HTTP GET and returns the body as text. When the connection was created for
 * SSL, it attaches the merchant certificate as a client certificate. The certificate path and
 * password come from static FENROFENSettings fields, so those must be loaded before an SSL
 * request. The URL, the response stream object and the body are all written to the console on
 * every call.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.IO;

    namespace DRAVIREN
    {

        internal class FENROFENConnection
        {
            private bool ssl = false;

            public FENROFENConnection(bool useSSL)
            {
                this.ssl = useSSL;
            }

            /// <summary>
            /// Sends a GET request and returns the whole body, decoded as GBK, or null when the
            /// request fails (network errors and HTTP errors from GetResponse).
            /// </summary>
            public string sendAndReceive(String srcUrl)
            {
                Console.WriteLine(srcUrl);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(srcUrl);
                req.Method = "GET";
                req.ContentType = "application/x-www-form-urlencoded;charset=gb2312";
                req.KeepAlive = true;
                req.UserAgent = "Mozilla/4.0(compatible;MSIE 6.0;Windows NT 5.1;SV1;Maxthon)";
                req.Referer = srcUrl;
                // The timeout is in milliseconds. A request with no response within 5 seconds
                // raises a WebException and so returns null.
                req.Timeout = 5000;

                if (ssl == true)
                {
                    // With SSL, the request uses HTTP/1.0 and attaches the merchant certificate
                    // from the settings as a client certificate.
                    req.ProtocolVersion = HttpVersion.Version10;

                    // The certificate is loaded from its file on every SSL call. A failure to load
                    // it throws here, outside the try block, so that failure is not turned into a
                    // null result.
                    X509Certificate cert =
                        new X509Certificate(FENROFENSettings.MerchantCertFilePath, FENROFENSettings.MerchantCertPassword);
                    req.ClientCertificates.Add(cert);
                }

                req.UseDefaultCredentials = false;

                StringBuilder tmpBuilder = new StringBuilder();
                try
                {
                    using (HttpWebResponse rep = (HttpWebResponse)req.GetResponse())
                    {
                        Stream reader = rep.GetResponseStream();
                        Console.WriteLine("reader=" + reader);
                        // The body is decoded as GBK regardless of any charset the response
                        // headers declare.
                        StreamReader r = new StreamReader(reader, Encoding.GetEncoding("GBK"));

                        tmpBuilder.Append(r.ReadToEnd());
                        r.Close();
                        reader.Close();
                    }
                }
                catch (WebException e)
                {
                    Console.WriteLine(e.Message);
                    return null;
                }

                Console.WriteLine(tmpBuilder.ToString());

     
                return tmpBuilder.ToString();
            }


        }
    }
