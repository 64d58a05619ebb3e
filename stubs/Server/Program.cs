// Stand-in for the product's servers, which are not here: the service portal, the service gateway
// and the ticket storage ("RSS") service, all on http://127.0.0.1:PORT/ and answering exactly what
// the YoStoreAPI and EeeMagicAPI clients ask. Accounts are kept in memory while it runs.
// Start: mono ServiceStandIn.exe PORT [DEFAULT_SERVICE_AREA_ID] [REGION]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Security;
using System.Text;

namespace ServiceStandIn
{
    class Program
    {
        // id -> { password, the third value of updateLogin }
        static Dictionary<string, string[]> accounts = new Dictionary<string, string[]>();
        // the tokens that the gateway has handed out, the tickets that the ticket storage service knows
        static HashSet<string> tokens = new HashSet<string>();
        static Random random = new Random();
        static string baseUrl;
        static string areaId = "1";
        static string region = "europe";

        static void Main(string[] args)
        {
            baseUrl = "http://127.0.0.1:" + int.Parse(args[0]) + "/";
            if (args.Length > 1) areaId = args[1];
            if (args.Length > 2) region = args[2];

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Console.WriteLine("listening on " + baseUrl);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes(Answer(ctx.Request.Url.AbsolutePath.TrimEnd('/'), ctx.Request.QueryString));
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        static string Answer(string path, NameValueCollection q)
        {
            string uid = q["uid"] ?? "";
            bool known = accounts.ContainsKey(uid) && accounts[uid][0] == q["pwd"];
            switch (path)
            {
                case "/selfActivate":
                    string id;
                    do
                    {
                        id = "@@" + random.Next(100000000).ToString("D8");
                    } while (accounts.ContainsKey(id));
                    string password = random.Next(100000000).ToString("x8");
                    accounts[id] = new string[] { password, "" };
                    return Xml("status", "0", "userid", id, "password", password, "serviceGatewayURL", baseUrl + "gateway/");
                case "/requestServiceGateway":
                    return known ? Xml("status", "0", "serviceGatewayURL", baseUrl + "gateway/") : Xml("status", "1", "errMsg", "unknown account");
                case "/updateLogin":
                    string newId = q["newid"] ?? "";
                    if (!known) return Xml("status", "1", "errMsg", "unknown account");
                    if (newId != uid && accounts.ContainsKey(newId)) return Xml("status", "2", "errMsg", "id taken");
                    accounts.Remove(uid);
                    accounts[newId] = new string[] { q["newpwd"] ?? "", q["info"] ?? "" };
                    return Xml("status", "0");
                case "/requestDefaultServiceAreaId":
                    return Xml("status", "0", "areaid", areaId);
                case "/gateway/requestToken":
                    string token = known ? Guid.NewGuid().ToString("N") : "";
                    if (known) tokens.Add(token);
                    return Xml("token", token, "packageDisplay", "1",
                        "rssUrl", baseUrl + "rss/", "contentrelay", baseUrl + "relay/");
                case "/rss/eeemagic/region":
                    return tokens.Contains(q["ticket"] ?? "") ? Xml("region", region) : Xml("status", "1", "errMsg", "unknown ticket");
            }
            return Xml("status", "404", "errMsg", "no such request: " + path);
        }

        static string Xml(params string[] fields)
        {
            StringBuilder sb = new StringBuilder("<response>");
            for (int i = 0; i < fields.Length; i += 2)
            {
                sb.Append("<" + fields[i] + ">" + SecurityElement.Escape(fields[i + 1]) + "</" + fields[i] + ">");
            }
            return sb.Append("</response>").ToString();
        }
    }
}
