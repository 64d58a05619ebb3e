/*
 * Asks the gateway for a token with the account, the product key and the machine id. It keeps the
 * display flag, the RSS URL and the content relay URL from the same answer in public fields.
 */
using System;
using System.Xml;
using EeeStorageCommander.Entity;

namespace YoStoreAPI
{
    // client of the service gateway
    public class ServiceGateway
    {
        public string packageDisplay = "";
        public string rssUrl = "";
        public string contentrelay = "";

        private string url;
        private string uid;
        private string pwd;

        public ServiceGateway(string url, string uid, string pwd)
        {
            this.url = url;
            this.uid = uid;
            this.pwd = pwd;
        }

        // the token for the account, "" when the gateway gives none
        public string requestToken(MachineInfo mi, string productKey)
        {
            XmlDocument doc = XmlRequest.Get(url, "requestToken", "uid", uid, "pwd", pwd, "key", productKey, "mid", mi == null ? "" : mi.MachineID);
            // With no answer the public fields keep their earlier values; an answer that lacks a
            // tag sets that field to "".
            if (doc == null) return "";
            packageDisplay = XmlRequest.Text(doc, "packageDisplay");
            rssUrl = XmlRequest.Text(doc, "rssUrl");
            contentrelay = XmlRequest.Text(doc, "contentrelay");
            return XmlRequest.Text(doc, "token");
        }
    }
}
