/*
 * Provides MD5 hashing and TripleDES encryption. MakeMd5Hash turns a string into a lowercase hex
 * digest. Encrypt turns text into bytes, encrypts them with a key derived by MD5 and returns
 * Base64. Decrypt reverses each step in the opposite order. A round trip works only when both
 * sides use the same key string, and the same encoding for that key string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace BRARORIA.KM.Core.Common
{
    /// <summary>
    /// 安全性助手类
    /// </summary>
    public static class SecurityUtility
    {
        /// <summary>
        /// 对字符串进行Md5加密
        /// </summary>
        /// <param name="input">输入字符串</param>
        /// <returns></returns>
        public static string MakeMd5Hash(this string input)
        {
            // MD5 always yields 16 bytes, whatever the input length.
            MD5 md5 = MD5.Create();
            byte[] inputBytes = Encoding.Default.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            StringBuilder strb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits, for example 0x0A becomes
                // "0a", so the result is always 32 characters long.
                strb.Append(hash[i].ToString("x2"));
            }
            return strb.ToString();
        }

        /// <summary>
        /// 按key解密
        /// </summary>
        /// <param name="original">要解密的内容</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        public static string Decrypt(string original, string key)
        {
            // Decodes the plaintext with Encoding.Default, the same encoding the string Encrypt
            // overload uses to produce its bytes.
            return Decrypt(original, key,Encoding.Default);
        }

        /// <summary>
        /// 进行加密
        /// </summary>
        /// <param name="original">原文</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        public static string Encrypt(string original, string key)
        {
            byte[] bytes = Encoding.Default.GetBytes(original);
            byte[] keyBytes = Encoding.Default.GetBytes(key);
            // Base64 lets the binary ciphertext travel as text; Decrypt must undo it with
            // FromBase64String.
            return Convert.ToBase64String(Encrypt(bytes, keyBytes));
        }

        /// <summary>
        /// 进行解密
        /// </summary>
        /// <param name="encrypted">待解密的密文</param>
        /// <param name="key">密钥</param>
        /// <param name="encoding">原文编码</param>
        /// <returns></returns>
        public static string Decrypt(string encrypted, string key, Encoding encoding)
        {
            // Throws FormatException if the input is not valid Base64, before any decryption
            // starts.
            byte[] bytes = Convert.FromBase64String(encrypted);
            // The key is always encoded with Encoding.Default, whatever the encoding parameter is;
            // that parameter affects only the decoded plaintext.
            byte[] keyBytes = Encoding.Default.GetBytes(key);
            return encoding.GetString(Decrypt(bytes, keyBytes));
        }

        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="original">原文</param>
        /// <returns>MD5</returns>
        public static byte[] MakeMD5(byte[] original)
        {
            MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
            byte[] keyhash = hashmd5.ComputeHash(original);
            hashmd5 = null;
            return keyhash;
        }

        /// <summary>
        /// 对字符串进行加密
        /// </summary>
        /// <param name="original">原文字节数组</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        public static byte[] Encrypt(byte[] original, byte[] key)
        {
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            // Hashing the key with MD5 turns a key of any length into 16 bytes, which TripleDES
            // accepts as a two-part key. Encrypt and Decrypt must therefore receive the same key
            // bytes.
            tdes.Key = MakeMD5(key);
            // ECB mode uses no IV, so the key is the only value the two sides must share.
            tdes.Mode = CipherMode.ECB;
            ICryptoTransform cTransform = tdes.CreateEncryptor();
            // TransformFinalBlock pads the data to the 8-byte TripleDES block size with the
            // provider's default padding: 5 input bytes become 8, and 8 input bytes become 16.
            return cTransform.TransformFinalBlock(original, 0, original.Length);
        }

        /// <summary>
        /// 对字符串进行解密
        /// </summary>
        /// <param name="encrypted">待解密的数据</param>
        /// <param name="key">密钥</param>
        /// <returns>解密后的数据</returns>
        public static byte[] Decrypt(byte[] encrypted, byte[] key)
        {
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = MakeMD5(key);
            tdes.Mode = CipherMode.ECB;
            ICryptoTransform cTransform = tdes.CreateDecryptor();
            // If the key or the data does not match what Encrypt produced, the padding check
            // usually fails and throws CryptographicException instead of returning bytes.
            byte[] plainByte = cTransform.TransformFinalBlock(encrypted, 0, encrypted.Length);
            return plainByte;
        }
    }
}
