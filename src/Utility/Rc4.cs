/*
 * Implements RC4 over UTF-8 text and carries the cipher bytes as upper-case hex, two digits per
 * byte. RC4 XORs the data with a keystream, so Crypt both encrypts and decrypts, and DeHexRC4
 * undoes HexRC4 under the same key.
 */
using System;
using System.Text;

namespace Obsaza.Utility
{
    public class Rc4
    {
        // RC4 of the text's UTF-8 bytes under the key, written as upper-case hex
        public static string HexRC4(string text, string key)
        {
            byte[] data = Crypt(Encoding.UTF8.GetBytes(text), key);
            StringBuilder sb = new StringBuilder();
            foreach (byte b in data)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        public static string DeHexRC4(string hex, string key)
        {
            // An odd trailing hex digit is dropped by the integer division; a pair that is not hex
            // makes Convert.ToByte throw.
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return Encoding.UTF8.GetString(Crypt(data, key));
        }

        private static byte[] Crypt(byte[] data, string key)
        {
            byte[] k = Encoding.UTF8.GetBytes(key);
            byte[] s = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                s[i] = (byte)i;
            }
            // Key scheduling repeats the key bytes cyclically to permute s, so the keystream
            // depends only on the key.
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + k[i % k.Length]) & 0xFF;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
            }
            byte[] result = new byte[data.Length];
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 0xFF;
                j = (j + s[i]) & 0xFF;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
                // Each output byte is the input XORed with the next keystream byte, e.g. 0x41 ^
                // 0x2F = 0x6E.
                result[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 0xFF]);
            }
            return result;
        }
    }
}
