/*
 * Calls sign.dll directly in a fixed order: initialise with a certificate file and password, read
 * the certificate DN, import a root certificate, then sign a short string and print the result.
 * The three paths and the password can come from the arguments. A nonzero status prints a failure
 * message but does not stop the later steps.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime;
//为方便测试sign.dll写的一个函数。
namespace Test
{
    public class Program
    {
        /// <summary>
        /// These declarations marshal strings as ANSI and the output buffers as LPStr, whereas
        /// NetSignServer uses default marshalling.
        /// </summary>
        [DllImport("sign.dll", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern int sign_initialize(string certFile, string password, int ret); /// < param name="certFile">客户端证书文件c:/cert.pfx</param><param name="password">密码</param>
        [DllImport("sign.dll", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern int sign_getdn([MarshalAs(UnmanagedType.LPStr)]StringBuilder dn, int dnLength);
        [DllImport("sign.dll", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern int sign_importCAcert(string certFile);
        [DllImport("sign.dll", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern int sign_detachsign(string srcData, int srcLength, int temp, [MarshalAs(UnmanagedType.LPStr)]StringBuilder signData, int signLength);
        /// <summary>
        /// Optional arguments: certificate file, password, root certificate.
        /// </summary>
        static void Main(string[] args)
        {
            string certFile = args.Length > 0 ? args[0] : "C:\\bocomm\\cert\\301310063009501.PFX";
            string password = args.Length > 1 ? args[1] : "<certificate-password>";
            string rootCertFile = args.Length > 2 ? args[2] : "C:\\bocomm\\cert\\test_root.cer";
            int ret = sign_initialize(certFile, password, 1);
            if ( ret != 0)
            {
                Console.WriteLine("初始化签名控件失败！");
            }
            // The capacity of 100 matches the length passed as dnLength, so the buffer is the size
            // the native side is told.
            StringBuilder sb = new StringBuilder(100);
            int i = sign_getdn(sb, 100);

            // The DN is printed only when sign_getdn returns 0.
            if (i == 0)
            {
                Console.WriteLine(sb);
            }
           int c= sign_importCAcert(rootCertFile);
            if (c != 0)
            {
                Console.WriteLine("初始化签名控件失败！sign_importCAcert");
            }
            string s1 = "dfdf";
            StringBuilder sb2 = new StringBuilder(3000);
            // s1.Length counts UTF-16 characters. For this ASCII text it equals the ANSI byte
            // count of 4.
            int s = sign_detachsign(s1, s1.Length, 3, sb2, 3000);
            if (s != 0)
            {
                Console.WriteLine("签名失败！");
            }
            // This runs whatever status sign_detachsign returned.
            Console.WriteLine(sb2.ToString());
        }
       
    }
}
