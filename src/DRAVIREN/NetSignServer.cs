/*
 * Declares sign.dll entry points as static externs with StdCall convention, and contains no
 * managed logic. Going by the code and its comments, the calls initialise a key from a certificate
 * file and password, import a verification certificate, create and verify detached signatures,
 * fetch error text and the certificate DN, and set a log path. Each call returns an int status.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.XPath;
using System.Security;
using System.Web;
using System.Text;
using System.Runtime.InteropServices;

    namespace DRAVIREN
    {
        /// <summary>
        /// Declarations for sign.dll using default marshalling. The output parameters are
        /// declared as StringBuilder, as in Program.
        /// </summary>
        public class NetSignServer
        {
            //初始化密钥库，获取私钥
            [DllImport("sign.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int sign_initialize(String certFile, String password, int ret);  // 客户端证书文件c:/cert.pfx 密码

            [DllImport("sign.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int sign_finallize();

            /// <summary>
            /// 导入验签证书
            /// </summary>
            /// <param name="certFile">验签证书文件</param>
            /// <returns></returns>
            [DllImport("sign.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int sign_importCAcert(String certFile);       //验签证书文件c:/cert.pfx

            //签名  srcBuffer: 要签名的源字符串    srcLength: 要签名的字符串长度     signLength: 签名件字符串缓冲区长度     signBuffer:输出的签名后的字符串  
            [DllImport("sign.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int sign_detachsign(String srcData, int srcLength, int temp, StringBuilder signData, int signLength); 
            //签名验证
            [DllImport("sign.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int sign_detachverify(String origbuf, int origleng, String snbuf, int snleng, String temp, int temp1, String temp2, int temp3);

            [DllImport("sign.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int sign_geterrmsg(int a, StringBuilder b, StringBuilder c);

            //读取证书DN
            [DllImport("sign.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int sign_getdn(StringBuilder dn,int dnLength);

            [DllImport("sign.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int sign_setlogpath(String a, int b, int c);
        }


    }
