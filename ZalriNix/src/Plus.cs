/*
 * Checks whether a Plus plugin is installed. The plugin registered as "PlusPlugin" carries Base64
 * DES-encrypted data. Decrypt turns that data back into text, and IsPlusVersion is true only when
 * the text equals the plugin's own name.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace ZalriNix
{
    public class Plus
    {
        public static string Decrypt(string text, string decodeKey)
        {
            byte[] decryptKey;
            byte[] inputByteArray = new byte[8]; // IV placeholder
            try
            {
                // DES takes a 64-bit key, so only the first 8 characters are kept; a key that
                // encodes to any other byte count (shorter, or multibyte UTF-8) makes
                // CreateDecryptor throw.
                if (decodeKey.Length > 8)
                {
                    decodeKey = decodeKey.Substring(0, 8);
                }


                UTF8Encoding encoding = new UTF8Encoding();
                decryptKey = encoding.GetBytes(decodeKey);

                byte[] buffer2 = Convert.FromBase64String(text);
                DESCryptoServiceProvider provider2 = new DESCryptoServiceProvider();
                MemoryStream stream = new MemoryStream();
                CryptoStream stream2 = new CryptoStream(stream, provider2.CreateDecryptor(decryptKey, inputByteArray),
                                                        CryptoStreamMode.Write);
                stream2.Write(buffer2, 0, buffer2.Length);
                stream2.FlushFinalBlock();
                UTF8Encoding encoding2 = new UTF8Encoding();
                return encoding2.GetString(stream.ToArray());
            }
            catch (Exception exception)
            {
                // Bad Base64, key length or padding comes back as the exception's message rather
                // than being thrown, so a caller comparing the result just sees a mismatch.
                return exception.Message;
            }
        }

        public static bool IsPlusVersion
        {
            get
            {
                Plugin p = PluginManager.Instance.FindPlugin("PlusPlugin");
                if (p != null)
                {
                    if (p.Data != null)
                    {
                        string decodeKey = "DECODE_KEY_PLACEHOLDER";
                        string data = Decrypt(p.Data.ToString(), decodeKey);
                        // Exact, case-sensitive match only; a missing plugin, null Data or failed
                        // decrypt all give false.
                        return data == "PlusPlugin";
                    }
                }
                return false;
            }
        }
    }
}
