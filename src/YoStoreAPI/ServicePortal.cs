/*
 * Sends account and machine requests to the service portal through XmlRequest. Read copies status
 * and errMsg from every answer into public fields, and each method copies further tags only when
 * an answer arrived. Callers read the outcome from those fields after the call, except for
 * updateLogin's bool and requestDefaultServiceAreaId's string.
 */
using System;
using System.Xml;
using EeeStorageCommander.Entity;

namespace YoStoreAPI
{
    // client of the service portal; status stays "" when the portal can't be reached
    public class ServicePortal
    {
        public string status = "";
        public string errMsg = "";
        public string userID = "";
        public string userPassword = "";
        public string serviceGatewayURL = "";

        private string url;
        private string uid;
        private string pwd;

        public ServicePortal(string url, string uid, string pwd)
        {
            this.url = url;
            this.uid = uid;
            this.pwd = pwd;
        }

        public void selfActivate(MachineInfo mi)
        {
            // Needs no account but a non-null mi; every MachineInfo field is sent.
            XmlDocument doc = XmlRequest.Get(url, "selfActivate", "mf", mi.Manufacturer, "pd", mi.ProductName, "mac", mi.MacAddress, "uuid", mi.UUID, "mid", mi.MachineID);
            if (Read(doc))
            {
                userID = XmlRequest.Text(doc, "userid");
                userPassword = XmlRequest.Text(doc, "password");
                serviceGatewayURL = XmlRequest.Text(doc, "serviceGatewayURL");
            }
        }

        public bool updateLogin(string newId, string newPassword, string info)
        {
            // True only means an answer arrived; whether the rename worked is in status.
            return Read(XmlRequest.Get(url, "updateLogin", "uid", uid, "pwd", pwd, "newid", newId, "newpwd", newPassword, "info", info));
        }

        public void requestServiceGateway()
        {
            XmlDocument doc = XmlRequest.Get(url, "requestServiceGateway", "uid", uid, "pwd", pwd);
            if (Read(doc))
            {
                serviceGatewayURL = XmlRequest.Text(doc, "serviceGatewayURL");
            }
        }

        public string requestDefaultServiceAreaId()
        {
            XmlDocument doc = XmlRequest.Get(url, "requestDefaultServiceAreaId");
            return Read(doc) ? XmlRequest.Text(doc, "areaid") : "";
        }

        private bool Read(XmlDocument doc)
        {
            // No answer leaves status and errMsg as they were, "" on a new instance.
            if (doc == null) return false;
            status = XmlRequest.Text(doc, "status");
            errMsg = XmlRequest.Text(doc, "errMsg");
            return true;
        }
    }
}
