/*
 * Builds a GET URL from a base, a method name and name/value pairs, fetches it with SimpleHttp and
 * parses the body as XML.
 */
using System;
using System.Text;
using System.Web;
using System.Xml;
using Obsaza.Utility;

namespace YoStoreAPI
{
    internal class XmlRequest
    {
        // asks url/method?name=value&... and reads its XML answer; null when there is none
        internal static XmlDocument Get(string url, string method, params string[] query)
        {
            StringBuilder sb = new StringBuilder(url.TrimEnd('/') + "/" + method);
            // Arguments pair up as name, value, and an odd last name is ignored, e.g.
            // ("a","1","b") gives ?a=1; only the values are URL-encoded.
            for (int i = 0; i + 1 < query.Length; i += 2)
            {
                sb.Append(i == 0 ? "?" : "&").Append(query[i]).Append("=").Append(HttpUtility.UrlEncode(query[i + 1]));
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(SimpleHttp.SimplyGet(sb.ToString()));
                return doc;
            }
            catch
            {
                // An empty body, which SimpleHttp gives on failure, makes LoadXml throw and ends
                // here.
                return null;
            }
        }

        internal static string Text(XmlDocument doc, string tag)
        {
            XmlNode node = doc.GetElementsByTagName(tag).Item(0);
            return node == null ? "" : node.InnerText;
        }
    }
}
