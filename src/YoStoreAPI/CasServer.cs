/*
 * Logs in to a CAS server in two steps. GetTgt posts the username and password to url and returns
 * the ticket-granting ticket's URL. getServiceTicket then posts to that URL, naming url as the
 * service, and returns the ticket from the body. Both steps share Post and give "" on any failure,
 * so a "" tgt makes the second step give "" too.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace YoStoreAPI
{
    // client of a CAS server's REST protocol
    public class CasServer
    {
        private string url;
        private string uid;
        private string pwd;

        public CasServer(string url, string uid, string pwd)
        {
            this.url = url;
            this.uid = uid;
            this.pwd = pwd;
        }

        // the ticket-granting ticket's URL, from the Location of the answer
        public string GetTgt()
        {
            try
            {
                using (HttpWebResponse res = Post(url, "username=" + HttpUtility.UrlEncode(uid) + "&password=" + HttpUtility.UrlEncode(pwd)))
                {
                    return res.Headers["Location"] ?? "";
                }
            }
            catch
            {
                return "";
            }
        }

        public string getServiceTicket(string tgt)
        {
            try
            {
                using (HttpWebResponse res = Post(tgt, "service=" + HttpUtility.UrlEncode(url)))
                using (StreamReader sr = new StreamReader(res.GetResponseStream()))
                {
                    return sr.ReadToEnd().Trim();
                }
            }
            catch
            {
                return "";
            }
        }

        private static HttpWebResponse Post(string address, string form)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(address);
            req.Method = "POST";
            // Redirects are not followed, so the Location header of the creation answer reaches
            // GetTgt instead of being used for a new request.
            req.AllowAutoRedirect = false;
            req.ContentType = "application/x-www-form-urlencoded";
            byte[] body = Encoding.UTF8.GetBytes(form);
            using (Stream s = req.GetRequestStream())
            {
                s.Write(body, 0, body.Length);
            }
            return (HttpWebResponse)req.GetResponse();
        }
    }
}
