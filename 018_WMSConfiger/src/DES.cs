using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace WMSConfiger
{
    /// <summary>
    /// DES加密解密, for the connection string kept in the config file (Base64 text).
    /// </summary>
    public class DES
    {
        private static readonly byte[] key = Encoding.ASCII.GetBytes("WMSCfg35");
        private static readonly byte[] iv = Encoding.ASCII.GetBytes("LordaVia");

        public static string Encode(string str)
        {
            return Convert.ToBase64String(Run(new DESCryptoServiceProvider().CreateEncryptor(key, iv), Encoding.UTF8.GetBytes(str)));
        }

        public static string Decode(string str)
        {
            return Encoding.UTF8.GetString(Run(new DESCryptoServiceProvider().CreateDecryptor(key, iv), Convert.FromBase64String(str)));
        }

        private static byte[] Run(ICryptoTransform transform, byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
