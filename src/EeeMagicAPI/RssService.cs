/*
 * Asks the ticket storage service, via XmlRequest, which region a ticket belongs to.
 */
using System;
using System.Xml;
using YoStoreAPI;

namespace EeeMagicAPI
{
    // client of the ticket storage service
    public class RssService
    {
        private string url;
        private string ticket;

        public RssService(string url, string ticket)
        {
            this.url = url;
            this.ticket = ticket;
        }

        public string GetRegion()
        {
            XmlDocument doc = XmlRequest.Get(url, "region", "ticket", ticket);
            // No usable answer (a null document) and an answer without a region element both give
            // "".
            return doc == null ? "" : XmlRequest.Text(doc, "region");
        }
    }
}
