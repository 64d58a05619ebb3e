using System;
using System.Text;

namespace Obsaza.Utility
{
    public class SimpleEncrypt
    {
        // reversible: Base64 of the UTF-8 bytes
        public static string StringEncrypt(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }
    }
}
