/*
 * Encrypts and decrypts bytes, strings and files with RijndaelManaged, using a key built from a
 * text string. GetAesKey turns any non-empty string into exactly 32 key bytes. Encrypt and Decrypt
 * each run one TransformFinalBlock in ECB mode with PKCS7 padding. EncodeString and DecodeString
 * wrap these with UTF-8 and Base64 so a string round-trips as text. DecodeFile decrypts a whole
 * file into another and reports any failure as false instead of throwing. Data comes back only
 * when both directions are given the same key string.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace FentaZa.Common
{
    public class AESHelper
    {
        /// <summary>
        /// Pads the key with '0' or cuts it to 32 characters; for example "abc" becomes "abc"
        /// followed by 29 zeros. A null or empty key throws ArgumentNullException.
        /// </summary>
        private static byte[] GetAesKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw (new ArgumentNullException("key", "Aes密钥不能为空"));
            }
            if (key.Length < 32)
            {
                key = key.PadRight(32, '0');
            }
            if (key.Length > 32)
            {
                key = key.Substring(0, 32);
            }
            // A character outside ASCII takes more than one byte, so the bytes are cut to 32 too.
            byte[] keyBytes = UTF8Encoding.UTF8.GetBytes(key);
            Array.Resize(ref keyBytes, 32);
            return keyBytes;
        }
        public static byte[] Encrypt(byte[] toEncrypt, string key)
        {
            byte[] keyArray = GetAesKey(key);

            RijndaelManaged rDel = new RijndaelManaged();
            // A 32-byte key selects 256-bit keys, and no IV is set because ECB mode does not use
            // one.
            rDel.Key = keyArray;
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = rDel.CreateEncryptor();
            // PKCS7 always adds padding, so the output is rounded up to the next 16-byte block,
            // with a whole extra block when the input is already aligned: 20 bytes give 32, and 16
            // bytes also give 32.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncrypt, 0, toEncrypt.Length);
            return resultArray;
        }
        public static byte[] Decrypt(byte[] toDecrypt, string key)
        {
            byte[] keyArray = GetAesKey(key);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = rDel.CreateDecryptor();
            // The input length must be a multiple of 16. A wrong key or cut-off data usually fails
            // the padding check and throws CryptographicException.
            byte[] resultArray = cTransform.TransformFinalBlock(toDecrypt, 0, toDecrypt.Length);
            return resultArray;
        }

        /// <summary>
        /// Aes加密后BASE64编码
        /// <param name="data">字符串数据</param>
        /// <param name="key">Aes密钥</param>
        /// </summary>
        public static string EncodeString(string data, string key)
        {
            var array = UTF8Encoding.UTF8.GetBytes(data);
            var enArray = Encrypt(array, key);
            string base64 = Convert.ToBase64String(enArray);
            return base64;
        }

        /// <summary>
        /// BASE64解码后Aes解密
        /// <param name="data">字符串数据（base64）</param>
        /// <param name="key">Aes密钥</param>
        /// </summary>
        public static string DecodeString(string data, string key)
        {
            // Text that is not valid Base64 throws FormatException before any decryption runs.
            var deArray = Convert.FromBase64String(data);
            var array = Decrypt(deArray, key);
            var str = UTF8Encoding.UTF8.GetString(array);
            return str;
        }

        /// <summary>
        /// ASE解密文件
        /// <param name="sourceFile">源文件名称</param>
        /// <param name="targetFile">目标文件名称</param>
        /// <param name="key">Aes密钥</param>
        /// </summary>
        public static bool DecodeFile(string sourceFile, string targetFile, string key)
        {
            try
            {
                // Any exception in this block ends in false, including a missing source file or a
                // decrypt failure.
                using (FileStream stream = File.Open(sourceFile, FileMode.Open))
                {
                    byte[] data = new byte[stream.Length];
                    // The whole file is loaded into memory and decrypted in a single call.
                    stream.Read(data, 0, (int)stream.Length);

                    byte[] des = Decrypt(data, key);
                    // FileMode.Create overwrites an existing target. The target is opened only
                    // after decryption succeeds, so a failed decrypt leaves it untouched.
                    using (FileStream ts = File.Open(targetFile, FileMode.Create))
                    {
                        ts.Write(des, 0, des.Length);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
