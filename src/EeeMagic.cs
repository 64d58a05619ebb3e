/*
 * Command-line helper for a desktop storage client. Every run first makes sure a service portal
 * URL is stored, creates the per-user work folder, builds a 16-character machine id, stores its
 * Rc4-encoded form as ProductKey, and only then looks at args[0]. Commands call ServicePortal,
 * ServiceGateway and RssService to activate, log in and resolve a region. Results go to standard
 * output (often Rc4-encoded, "||"-joined fields) or to registry values such as ticket, Region and
 * CmdRS for the calling process to read. The static fields RC4KEY, servicePortalURL and tempfolder
 * are filled by Main and read by the helpers, so the helpers depend on Main's setup having run
 * first.
 */
using System;

using System.Globalization;
using Microsoft.Win32;

using System.Xml;
using System.Web;
using EeeMagicAPI;
using EeeStorageCommander.Handler;
using EeeStorageCommander.Entity;
using System.IO;
using YoStoreAPI;
using Obsaza.Utility;
using System.Diagnostics;

namespace EeeMagic
{
    /// <summary>
    /// Static-only command dispatcher: Main parses the arguments and every other member is a helper
    /// that Main calls directly or that works on the same static state and registry values.
    /// </summary>
    class Commander
    {
        #region Constructor
        #endregion
        #region parameters
        /// <summary>
        /// Static initializers run in textual order, so programPath must stay above the three paths
        /// built from it; a string field read before its initializer is null, and null concatenates
        /// as empty, so a reordered trunkPath would become just the separator plus "Trunk".
        /// </summary>
        internal static string programPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + Path.DirectorySeparatorChar + "EeeStorageCommandlineTool";
        internal static string trunkPath = programPath + Path.DirectorySeparatorChar + "Trunk";
        internal static string uploadPath = programPath + Path.DirectorySeparatorChar + "Workarea";
        internal static string notUploadedPath = programPath + Path.DirectorySeparatorChar + "Upload to Eee Storage" + Path.DirectorySeparatorChar + "Not uploaded files";
        internal static string versionString = "2.0.0";
        /// <summary>
        /// Only a startup default: Main replaces it with the registry value, and several branches
        /// restore this literal when the field is empty.
        /// </summary>
        internal static string servicePortalURL = "http://sp.portal.example";
        internal static string defaultEmagicUrl = "http://192.168.1.201";
        /// <summary>
        /// Holds the key that GetRc4 and DeRc4 receive at call time; Main assigns it before the
        /// switch, so every command sees the same key.
        /// </summary>
        internal static string RC4KEY = "";
        internal static string CasUrl = "https://casserver.example:8443/cas/v1/tickets";
        internal static string ikeyServerUrl = "http://192.168.1.201/eeemagic/briveria_support/";
        /// <summary>
        /// Filled in Main with the AppData folder plus a fixed subfolder; checkLangFiles and
        /// updateSmartAssist read and write files beneath it.
        /// </summary>
        internal static string tempfolder = "";
        /// <summary>
        /// Captured once at type initialization from the process working directory, so it depends
        /// on where the tool was launched, not on where the executable lives.
        /// </summary>
        internal static string appPath = Environment.CurrentDirectory + Path.DirectorySeparatorChar;
        /// <summary>
        /// Written only by /geteeestorageaccountinfo, which prints it as 1 or 0 after its network
        /// work.
        /// </summary>
        internal static bool isConn;
        #endregion
        #region commander main entry
        /// <summary>
        /// The setup block before the argument check runs on every invocation, even a bare one, so
        /// DEBUG_MID, ProductKey and WorkPath are rewritten each time the tool starts.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Exceptions that no inner handler catches end here and only their message is printed,
            // so a caller reading stdout receives error text instead of the expected value.
            try
            {
                // An empty registry value is replaced by the built-in default and written back, so
                // later runs and other processes read the same URL.
                servicePortalURL = RegistryHandler.GetYostoreValue("servicePortalURL");
                if (servicePortalURL == "")
                {
                    servicePortalURL = "http://sp.portal.example";
                    RegistryHandler.SetYostoreValue("servicePortalURL", servicePortalURL);
                }

                tempfolder = Environment.GetEnvironmentVariable("AppData");
                string prodkey = "";

                // Appended with a literal backslash rather than Path.DirectorySeparatorChar, so
                // this path is Windows-shaped regardless of the separator constant used elsewhere.
                tempfolder += "\\Briveria\\BRIVERIA Vibe";
                
                // This registry read is overwritten at the encoding step below, so only the
                // freshly computed ProductKey survives Main's setup.
                prodkey = RegistryHandler.GetBriveriaEeeArenaValue("ProductKey");
                RC4KEY = "RC4_KEY_PLACEHOLDER";

                // The folder has to exist before /getlanguage copies language files into it and
                // before ProductKey and WorkPath point other components at it.
                if (!Directory.Exists(tempfolder))
                {
                    Directory.CreateDirectory(tempfolder);
                }

                string productId = "";
                string productKey = null;

                // The machine id is recomputed and re-encoded on every run; commands that need it
                // later (/updatelogin, /loginTest, GetWebAuthenString) decode ProductKey back with
                // DeRc4 instead of calling GetPcId again.
                productId = GetPcId();
                prodkey = GetRc4(productId, RC4KEY);

                RegistryHandler.SetBriveriaEeeArenaValue("DEBUG_MID", productId);
                RegistryHandler.SetBriveriaEeeArenaValue("ProductKey", prodkey);
                RegistryHandler.SetBriveriaEeeArenaValue("WorkPath", tempfolder);

                // Every command needs at least one extra argument, even those that never read it:
                // "tool /connectionstatus" alone prints the Environment.TickCount millisecond
                // counter and exits without running the command.
                if (args.Length < 2)
                {
                    Console.Out.Write(Environment.TickCount);
                    return;
                }

                string uid = "";
                string password = "";
                string language = "";

                string regionDomain = "";
                bool stat;
                MachineInfo mi = null;
               

                // language is always empty at this point, so LanguageSetCheck always runs here and
                // may store a Language value on the first run.
                if (language.Length == 0)
                {
                    language = LanguageSetCheck();
                }
                // An argument that matches no case falls out of the switch and prints nothing.
                switch (args[0])
                {
                    #region /Command Line Action
                    case "/initsmartassist":
                        //not used
                        break;
                    case "/updateSmartAssist":
                        //not used
                        break;
                    // Output is line-based: connectivity as 1 or 0 on the first line, the locale
                    // code after it; on failure the handler prints 0, en_US and the exception
                    // message on three lines, so callers parse by line.
                    case "/getlanguage":
                        try
                        {
                        	if (language.Length == 0)
                            {
                            	language = LanguageSetCheck();
                            }
                            // An empty destination makes checkLangFiles build a path that starts
                            // with the separator; tempfolder is normally set by Main at this
                            // point.
                            checkLangFiles(language, "", tempfolder == null ? "" : tempfolder);
                            
                            
                            stat = NetStatus.IsConnectedToInternet();
                            Console.Out.WriteLine(stat ? 1 : 0);
                            Console.Out.Write(language);
                        }
                        catch (Exception e)
                        {
                            Console.Out.WriteLine(0);
                            Console.Out.WriteLine("en_US");
                            Console.Out.WriteLine(e.Message);
                        }
                        break;
                    // Expects the new login details in args[2] to args[4]; credentials are looked
                    // up under the product id decoded from ProductKey, and only accounts whose
                    // stored uid begins with "@@" reach the portal, others print nothing.
                    case "/updatelogin":
                        #region update login
                        try
                        {
                            prodkey = RegistryHandler.GetBriveriaEeeArenaValue("ProductKey");
                            productId = DeRc4(prodkey, RC4KEY);
                            uid = RegistryHandler.GetUid(productId);
                            password = RegistryHandler.GetPwd(productId);

                            if (uid.StartsWith("@@"))
                            {
                                ServicePortal sp = new YoStoreAPI.ServicePortal(servicePortalURL, uid, password);
                                // The portal status is printed either way; status "0" means the
                                // new credentials are saved, the cached gateway URL is blanked so
                                // the next activation requests a fresh one, and the helper
                                // processes are restarted to pick up the change.
                                if (sp.updateLogin(args[2], args[3], args[4]))
                                {
                                    Console.Out.Write(sp.status);
                                    if (sp.status == "0")
                                    {
                                        RegistryHandler.PutUidPwd(args[2], args[3], productId);
                                        RegistryHandler.SetYostoreValue("serviceGatewayURL", "");
                                        restartEeeStore();
                                    }
                                }
                                else
                                {
                                    // Besides printing, the failure status and the portal's error
                                    // text go to DEBUG_SPSTAT and CmdRS so a caller that reads the
                                    // registry sees them too.
                                    Console.Out.Write(sp.status);
                                    RegistryHandler.regKeyAppArena.SetValue("DEBUG_SPSTAT", sp.status);
                                    RegistryHandler.regKeyAppArena.SetValue("CmdRS", sp.errMsg);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.Out.Write(e.Message);
                            RegistryHandler.regKeyAppArena.SetValue("CmdRS", e.Message);
                        }
                        #endregion
                        break;
                    case "/getfilestatistics":
                        //not used
                        break;

                    // Prints a bare 1 or 0 with no newline, or the exception message if the check
                    // throws.
                    case "/connectionstatus":
                        try
                        {
                            stat = NetStatus.IsConnectedToInternet();
                            Console.Out.Write(stat ? 1 : 0);
                        }
                        catch (Exception e)
                        {
                            Console.Out.Write(e.Message);
                        }
                        break;
                    case "/systeminformation":
                        // not used
                        break;
                    // Prints the MachineInfo string form as returned by its ToString.
                    case "/machineinformation":
                        mi = MachineInfoHandler.getMachineInfo();

                        Console.Out.Write(mi.ToString());
                        break;

                    // Requires exactly three arguments: command, product id, product key; any
                    // other count returns without output. Results are always one Rc4-encoded
                    // string of five "||"-separated fields: status, uid, password, language,
                    // gateway URL.
                    case "/selfactivation":
                        #region activation
                        {
                            if (args.Length != 3) return;

                            // Unlike /updatelogin, the product id comes from the command line
                            // here, not from the decoded ProductKey.
                            productId = args[1];
                            productKey = args[2];
                            string smode = "0";
                            string gatewayUrl = "";
                            string ticket = "";

                            try
                            {
                                // Stored credentials are read only when the raw USERID and
                                // USERPASSWORD values exist; any exception is swallowed, leaving
                                // uid, password and gatewayUrl empty so the self-activation branch
                                // runs.
                                if (RegistryHandler.GetYostoreValue("USERID") != "")
                                {
                                    uid = RegistryHandler.GetUid(productId);
                                }
                                if (RegistryHandler.GetYostoreValue("USERPASSWORD") != "")
                                {
                                    password = RegistryHandler.GetPwd(productId);
                                }

                                gatewayUrl = RegistryHandler.GetYostoreValue("serviceGatewayURL");
                            }
                            catch { }

                          
                            
                            string ticketServer = "";
                            string externalSupport = "";
                            // Cached values act as defaults; RssService and Domain are replaced
                            // below when the gateway returns http URLs, and Region is looked up
                            // only when none is cached.
                            language = RegistryHandler.GetBriveriaEeeArenaValue("Language");
                            string domain = RegistryHandler.GetBriveriaEeeArenaValue("Domain");
                            ticketServer = RegistryHandler.GetBriveriaEeeArenaValue("RssService");
                            regionDomain = RegistryHandler.GetBriveriaEeeArenaValue("Region");

                            try
                            {

                                // No stored account means the anonymous portal must create one.
                                // Status "" (no answer) yields a -999 result, status "0" with a
                                // uid beginning "@@" saves the account and requests its gateway,
                                // and any other outcome yields an empty status field.
                                if (uid == null || uid.Length == 0)
                                {
                                    mi = MachineInfoHandler.getMachineInfo();
                                    smode = selfActivate(ref uid, ref password, mi, productId);
                                    if (smode == "")
                                    {
                                        Console.Out.Write(GetRc4("-999||-||-||-||-", RC4KEY));
                                        return;
                                    }
                                    else if (smode == "0")
                                    {
                                        if (uid.IndexOf("@@") == 0)
                                        {
                                            RegistryHandler.PutUidPwd(uid, password, productId);
                                            gatewayUrl = requestServiceGateway(uid, password);
                                            RegistryHandler.SetYostoreValue("serviceGatewayURL", gatewayUrl);
                                        }
                                        else
                                        {
                                            Console.Out.Write(GetRc4("" + "||-||-||-||-", RC4KEY));
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        Console.Out.Write(GetRc4("" + "||-||-||-||-", RC4KEY));
                                        return;
                                    }

                                }
                                else
                                {
                                    // ticket still holds the empty value assigned above, so a
                                    // gateway is always requested for the stored account and the
                                    // result overwrites the cached serviceGatewayURL.
                                    if (ticket == null || ticket.Length == 0)
                                    {
                                        gatewayUrl = requestServiceGateway(uid, password);
                                        RegistryHandler.SetYostoreValue("serviceGatewayURL", gatewayUrl);
                                    }
                                    // An empty or null gateway means the stored account was not
                                    // accepted: its credentials are cleared and the same
                                    // self-activation sequence as the first branch runs.
                                    if (gatewayUrl == null || gatewayUrl.Length == 0)
                                    {
                                        RegistryHandler.PutUidPwd("", "", productId);
                                        mi = MachineInfoHandler.getMachineInfo();
                                        smode = selfActivate(ref uid, ref password, mi, productId);
                                        if (smode == "")
                                        {
                                            Console.Out.Write(GetRc4("-999||-||-||-||-", RC4KEY));
                                            return;
                                        }
                                        else if (smode == "0")
                                        {
                                            if (uid.IndexOf("@@") == 0)
                                            {
                                                RegistryHandler.PutUidPwd(uid, password, productId);
                                                gatewayUrl = requestServiceGateway(uid, password);
                                                RegistryHandler.SetYostoreValue("serviceGatewayURL", gatewayUrl);
                                            }
                                            else
                                            {
                                                Console.Out.Write(GetRc4("" + "||-||-||-||-", RC4KEY));
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            Console.Out.Write(GetRc4("" + "||-||-||-||-", RC4KEY));
                                            return;
                                        }

                                    }
                                    // Reached when self-activation succeeded yet still produced no
                                    // gateway URL; -888 distinguishes this from the -999 no-answer
                                    // case.
                                    if (gatewayUrl == null || gatewayUrl.Length == 0)
                                    {
                                        Console.Out.Write(GetRc4("-888||-||-||-||-", RC4KEY));
                                        return;
                                    }

                                }
                                if (uid.StartsWith("@@") == false)
                                {
                                    //not soho user, disable external
                                    RegistryHandler.SetYostoreValue("Ext", "1");
                                }
                                // The token call also returns the package display text and the rss
                                // and content-relay URLs; only URLs that start with "http",
                                // compared case-insensitively, replace the cached RssService and
                                // Domain, so a blank or error field keeps the previous value.
                                if (ticket == null || ticket.Length == 0)
                                {
                                    ServiceGateway sg = new ServiceGateway(gatewayUrl, uid, password);
                                    ticket = sg.requestToken(mi, productKey);
                                    externalSupport = sg.packageDisplay;
                                    if (sg.rssUrl.ToLower().StartsWith("http"))
                                    {
                                        RegistryHandler.SetBriveriaEeeArenaValue("RssService", sg.rssUrl);
                                        ticketServer = sg.rssUrl;
                                    }

                                    if (sg.contentrelay.ToLower().StartsWith("http"))
                                    {
                                        RegistryHandler.SetBriveriaEeeArenaValue("Domain", sg.contentrelay);
                                        domain = sg.contentrelay;
                                    }

                                }

                                // Stored even when empty, so a failed token request clears the
                                // previous ticket.
                                RegistryHandler.SetBriveriaEeeArenaValue("ticket", ticket);
                                if (regionDomain.Length == 0)
                                {
                                    // The region URL is the ticket server plus "eeemagic/", so
                                    // RssService must end with a slash; GetRegion already writes
                                    // Region, and this second write also stores a Test_Region
                                    // override if one is set.
                                    regionDomain = GetRegion(ticketServer + "eeemagic/", ticket);
                                    RegistryHandler.SetBriveriaEeeArenaValue("Region", regionDomain);
                                }

                                // smode starts as "0", so both the stored-account path and a
                                // successful self-activation report status 0; the password is sent
                                // only inside the encoded string.
                                string output = "" + smode + "||" + uid + "||" + password + "||" + language + "||" + gatewayUrl;
                                output = GetRc4(output, RC4KEY);
                                Console.Out.Write(output);
                                return;
                               
                            }
                            catch
                            {
                                // Any failure in activation is reported only through dlstat = 4
                                // with nothing printed; if the key is missing OpenSubKey returns
                                // null and the resulting exception reaches the outer handler,
                                // which prints its message.
                                Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"software\briveria\BRIVERIA VIBE", true).SetValue("dlstat", "4");
                                
                            }
                        }
                        #endregion
                        break;

                    // Online, this refreshes the service-area URLs, launches the updater and
                    // resolves a region; offline it sets dlstat to 4. In both cases connectivity
                    // is printed last as 1 or 0.
                    case "/geteeestorageaccountinfo":
                        #region setup
                        try
                        {
                            if (language.Length == 0)
                            {
                                language = LanguageSetCheck();
                            }


                            isConn = NetStatus.IsConnectedToInternet();
                            if (isConn)
                            {
                                if (servicePortalURL == "")
                                {
                                    servicePortalURL = "http://sp.portal.example";
                                }

                                string s = "";
                                int i = 0;


                                s = servicePortalURL;


                                try
                                {
                                    if (s.IndexOf(":") > 0) s = s.Substring(s.IndexOf(":"));
                                    if (s.IndexOf("/") > 0) s = s.Substring(s.IndexOf("/") + 1);
                                    if (s.IndexOf("/") > 0) s = s.Substring(s.IndexOf("/") + 1);
                                    if (s.StartsWith("/")) s = s.Substring(1);
                                }
                                catch { }

                                if (s.IndexOf(":") > 0)
                                {
                                    i = s.LastIndexOf(":");
                                    s = s.Substring(0, i);
                                }
                                else if (s.IndexOf("/") > 0)
                                {
                                    i = s.LastIndexOf("/");
                                    s = s.Substring(0, i);
                                }

                                // getServiceAreaId runs before the updater so the RssService value
                                // GetRegion reads below may already hold the area default; its
                                // return value is not needed here because the results live in the
                                // registry.
                                getServiceAreaId();
                                updateEMagic();



                                // regionDomain is never assigned on this path, so the region
                                // lookup always runs using the stored RssService and ticket.
                                if (regionDomain.Length == 0)
                                {
                                    string ticketServer = RegistryHandler.GetBriveriaEeeArenaValue("RssService");
                                    regionDomain = GetRegion(ticketServer + "eeemagic/", RegistryHandler.GetBriveriaEeeArenaValue("ticket"));
                                    RegistryHandler.SetBriveriaEeeArenaValue("Region", regionDomain);
                                }
                            }
                            else
                            {
                                Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"software\briveria\BRIVERIA VIBE", true).SetValue("dlstat", "4");
                            }
                            Console.Write(isConn?1:0);

                        }
                        catch (Exception e)
                        {
                            Console.Write(e.Message);
                        }
                        #endregion
                        break;
                    // The header is stored in CmdRS rather than printed, so the caller must read
                    // the registry after the process exits.
                    case "/getHeader":
                        string strVer = "";
                        string strOS = "";
                        string strMF = "";
                        string strPD = "";
                        string arenaVersion = "";

                        string cmdrs = "NULL";
                        #region get header
                        // Each source is guarded separately, so a failing machine or OS query
                        // leaves its field empty instead of stopping the header.
                        try
                        {
                            MachineInfo macInfo = MachineInfoHandler.getMachineInfo();
                            strMF = macInfo.Manufacturer;
                            strPD = macInfo.ProductName;
                        }
                        catch { }
                        try
                        {
                            OperatingSystem os = Environment.OSVersion;
                            strOS = os.VersionString;

                            arenaVersion = RegistryHandler.GetBriveriaEeeArenaValue("Version");

                        }
                        catch { }

                        if (RC4KEY == "") RC4KEY = "RC4_KEY_PLACEHOLDER";
                        try
                        {
                            // Example of the plain text before encoding: "VER:" + Version +
                            // "||OS:" + OS version string + "||MF:" + manufacturer + "||PD:" +
                            // product name; if encoding throws, CmdRS receives "ERR" instead.
                            cmdrs = "VER:" + arenaVersion + "||OS:" + strOS + "||MF:" + strMF + "||PD:" + strPD;
                            strVer = GetRc4(cmdrs, RC4KEY);

                        }
                        catch
                        {
                            strVer = "ERR";
                        }
                        RegistryHandler.SetBriveriaEeeArenaValue("CmdRS", strVer);

                        #endregion
                        break;
                    // Reads uid and password from args[2] and args[3]; a missing argument is
                    // swallowed and leaves the value empty, which the portal then rejects. Prints
                    // "1" only when a gateway URL and a non-empty token are both obtained,
                    // otherwise "0".
                    case "/loginTest":
                        string ret = "";
                        try
                        {
                            
                            string testuid = "";
                            string testpwd = "";
                            try
                            {
                                testuid = args[2];
                                testpwd = args[3];
                            }
                            catch { }
                            if (servicePortalURL == "")
                            {
                                servicePortalURL = "http://sp.portal.example";
                            }
                            
                            string sgwurl = requestServiceGateway(testuid, testpwd);

                            if (sgwurl == null || sgwurl.Length == 0)
                            {
                                ret = "0";
                            }
                            else
                            {
                                // The gateway URL is cached as soon as the portal returns one,
                                // before the token request, so a later token failure still leaves
                                // the new gateway stored.
                                RegistryHandler.SetYostoreValue("serviceGatewayURL", sgwurl);

                                ServiceGateway sg = new ServiceGateway(sgwurl, testuid, testpwd);

                                string token = sg.requestToken(mi, productKey);


                                if (sg.rssUrl.ToLower().StartsWith("http"))
                                {
                                    RegistryHandler.SetBriveriaEeeArenaValue("RssService", sg.rssUrl); //ticket storage service
                                }

                                if (sg.contentrelay.ToLower().StartsWith("http"))
                                {
                                    RegistryHandler.SetBriveriaEeeArenaValue("Domain", sg.contentrelay);
                                }

                                // An empty token clears the stored ticket; a valid one saves the
                                // tested credentials under the product id decoded from ProductKey
                                // and stores the token as the ticket.
                                if (token == null || token.Length == 0)
                                {
                                    ret = "0";
                                    RegistryHandler.SetBriveriaEeeArenaValue("ticket","");
                                }
                                else
                                {
                                    prodkey = RegistryHandler.GetBriveriaEeeArenaValue("ProductKey");
                                    productId = DeRc4(prodkey, RC4KEY);
                                    RegistryHandler.PutUidPwd(testuid, testpwd, productId);
                                    RegistryHandler.SetBriveriaEeeArenaValue("ticket", token);
                                    ret = "1";
                                }

                            }
                        }
                        catch
                        {
                            ret = "0";

                        }
                        Console.Out.Write(ret);

                         break;
                    // The XML credential string is URL-encoded before Rc4 encoding, so a receiver
                    // has to reverse the Rc4 step first and URL-decode second.
                    case "/GetLStr":
                        if (RC4KEY == "") RC4KEY = "RC4_KEY_PLACEHOLDER";
                        cmdrs = GetWebAuthenString();
                        cmdrs = HttpUtility.UrlEncode(cmdrs);

                        strVer = GetRc4(cmdrs, RC4KEY);

                        Console.Out.Write(strVer);
                         break;

                    #endregion
                }
            }
            catch (Exception e)
            {
                Console.Out.Write(e.Message);
            }
        }
        #endregion

        #region shared functions
        /// <summary>
        /// Builds an authen XML document holding time, userid and hashpwd elements, with
        /// credentials looked up under the product id decoded from ProductKey, then passes the
        /// serialized XML through SimpleEncrypt.StringEncrypt; on any exception the method returns
        /// whatever ret last held.
        /// </summary>
        private static string GetWebAuthenString()
        {
            string ret = "";
            try
            {
                XmlDocument doc = null;
                XmlElement root = null;
                XmlElement node = null;
                string prodkey = RegistryHandler.GetBriveriaEeeArenaValue("ProductKey");
                string productId = DeRc4(prodkey, RC4KEY);

                // Ticks modulo 17 gives 0 to 16, and that many leading digits are cut from the
                // tick string: with len 5 and an 18-digit tick count, the last 13 digits remain,
                // so the time field length varies from call to call.
                int len = (int)(DateTime.Now.Ticks % 17);

                doc = new XmlDocument();
                root = doc.CreateElement("authen");
                doc.AppendChild(root);

                node = doc.CreateElement("time","");
                node.InnerText = DateTime.Now.Ticks.ToString().Substring(len);
                root.AppendChild(node);

                node = doc.CreateElement("userid", "");
                node.InnerText = RegistryHandler.GetUid(productId);
                root.AppendChild(node);

                node = doc.CreateElement("hashpwd", "");
                node.InnerText = RegistryHandler.GetPwd(productId);
                root.AppendChild(node);

                ret = doc.OuterXml;

                node = null;
                root = null;
                doc = null;

             


               ret = SimpleEncrypt.StringEncrypt(ret);
            }
            catch 
            { 
                ;
            }
            return ret;

        }

        /// <summary>
        /// Needs the PATH value to end with a separator because file names are appended directly;
        /// an empty PATH does nothing. Order: start the explorer-restart helper, kill BackupService
        /// and EeeStorageUploader, then start BackupService again. An exception stops the remaining
        /// steps silently.
        /// </summary>
        private static void restartEeeStore()
        {
            try
            {
                string installPath = RegistryHandler.GetYostoreValue("PATH");

                if (installPath.Length > 0)
                {
                    System.Diagnostics.Process.Start(installPath + "RestartExplorer.exe");

                    string name = "BackupService";
                    Process[] processes = Process.GetProcessesByName(name);
                    foreach (Process process in processes)
                    {
                        process.Kill();
                    }
                    name = "EeeStorageUploader";
                    processes = Process.GetProcessesByName(name);
                    foreach (Process process in processes)
                    {
                        process.Kill();
                    }
                    System.Diagnostics.Process.Start(installPath + "BackupService.exe");


                }
            }
            catch
            {
                ;
            }

        }
        /// <summary>
        /// Asks the portal anonymously for the default area id; a single-character id is
        /// left-padded, so "7" becomes "07" inside the gs and s host names. RssService is written
        /// only if still empty, while RssServiceU and DomainU are always refreshed; an exception
        /// returns "".
        /// </summary>
        private static string getServiceAreaId()
        {
            try
            {
                // get region <areaid>
                ServicePortal sp = new ServicePortal(servicePortalURL, "", "");
                string id = sp.requestDefaultServiceAreaId();


                if (id != null && id.Length > 0)
                {
                    if (id.Length < 2)
                    {
                        id = "0" + id;
                    }

                    if (RegistryHandler.GetBriveriaEeeArenaValue("RssService") == "")
                    {
                        RegistryHandler.SetBriveriaEeeArenaValue("RssService", "http://gs" + id + ".storage.example/");

                    }
                    RegistryHandler.SetBriveriaEeeArenaValue("RssServiceU", "http://gs" + id + ".storage.example/");
                    RegistryHandler.SetBriveriaEeeArenaValue("DomainU", "http://s" + id + ".relay.example/");
                }
                return id;
            }
            catch
            {
            }

            return "";
            
        }

        /// <summary>
        /// Builds Program Files plus the application folder, the stored Version value and
        /// Updater.exe, then starts it without waiting; the method returns true whether or not the
        /// start succeeded.
        /// </summary>
        private static bool updateEMagic()
        {
            try
            {
                Process updater = new Process();

                string inst = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);

                string ver = (string)Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"software\briveria\BRIVERIA VIBE", false).GetValue("Version", "");
                
                inst += "\\BRIVERIA\\BRIVERIA VIBE\\";
                inst += ver;
                inst += "\\Updater.exe";
                updater.StartInfo.FileName = inst;


                updater.Start();
            }
            catch { }



            return true;

        }

        /// <summary>
        /// Fetches a support XML from the stored RssService (or defaultEmagicUrl) plus
        /// "asussupport/" and compares its version, lang and support values with the stored ones
        /// through VersionChecker.isNew; each mismatch triggers one download and the stored value
        /// is advanced only after a 200 response, so a failed item is retried on the next call.
        /// </summary>
        private static bool updateSmartAssist()
        {
            string url = RegistryHandler.GetBriveriaSmartAssistValue("RssService");
            if (url == "") url = defaultEmagicUrl;

            string lang = RegistryHandler.GetBriveriaSmartAssistValue("Language");
            string version = RegistryHandler.GetBriveriaSmartAssistValue("SA_Version");
            string slang = RegistryHandler.GetBriveriaSmartAssistValue("SA_Lang");
            string ssupport = RegistryHandler.GetBriveriaSmartAssistValue("SA_Support");

            url = url + "asussupport/";
            string asussupport = SimpleHttp.SimplyGet(url);

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(asussupport);
                string nv, nl, ns;
                nv = doc.GetElementsByTagName("version").Item(0).InnerText;
                nl = doc.GetElementsByTagName("lang").Item(0).InnerText;
                ns = doc.GetElementsByTagName("support").Item(0).InnerText;

                bool result = true;

                // When isNew(stored, remote) is false, the setup program for the remote version is
                // downloaded into tempfolder and started without waiting.
                if (!VersionChecker.isNew(version, nv))
                {
                    if (SimpleHttp.SimplyDownload(url + "smartassist/setup/" + nv + "/SmartAssistSetup.exe", tempfolder, "SmartAssistSetup.exe") == SimpleHttp.STATUS.SC_200_OK)
                    {
                        RegistryHandler.SetBriveriaSmartAssistValue("SA_Version", nv);
                        Process.Start(tempfolder + Path.DirectorySeparatorChar + "SmartAssistSetup.exe");
                    }
                    else
                    {
                        result = false;
                    }
                }
                if (!VersionChecker.isNew(ssupport, ns))
                {
                    // The region archive for the current language is unpacked into the
                    // xml/<language> folder under tempfolder.
                    if (SimpleHttp.SimplyDownload(url + "region/?locale=" + lang, tempfolder, "region.zip") == SimpleHttp.STATUS.SC_200_OK)
                    {
                        string fn = tempfolder + Path.DirectorySeparatorChar + "region.zip";
                        SimpleZip.Extract(fn, tempfolder + Path.DirectorySeparatorChar + "xml" + Path.DirectorySeparatorChar + lang + Path.DirectorySeparatorChar);
                        RegistryHandler.SetBriveriaSmartAssistValue("SA_Support", ns);
                    }
                    else
                    {
                        result = false;
                    }
                }
                if (!VersionChecker.isNew(slang, nl))
                {
                    if (SimpleHttp.SimplyDownload(url + "smartassist/lang/" + lang + ".xml", tempfolder + Path.DirectorySeparatorChar + "lang", lang + ".xml") == SimpleHttp.STATUS.SC_200_OK)
                    {
                        RegistryHandler.SetBriveriaSmartAssistValue("SA_Lang", nl);
                    }
                    else
                    {
                        result = false;
                    }
                }
                // Returns false if any download did not return 200 or if parsing threw, for
                // example when the response is not XML or lacks an expected element.
                return result;
            }
            catch (Exception e)
            {
                return false;
            }

        }

        /// <summary>
        /// Same token request and URL caching as the inline code in /selfactivation and /loginTest:
        /// only rss and content-relay values starting with "http" overwrite RssService and Domain.
        /// </summary>
        private static string RequestToken(string sgwurl, string uid, string pwd, string prgkey, MachineInfo mi)
        {
            ServiceGateway sg = new ServiceGateway(sgwurl, uid, pwd);
            string ret = sg.requestToken(mi, prgkey);

            if (sg.rssUrl.ToLower().StartsWith("http"))
            {
                RegistryHandler.SetBriveriaEeeArenaValue("RssService", sg.rssUrl);
            }

            if (sg.contentrelay.ToLower().StartsWith("http"))
            {
                RegistryHandler.SetBriveriaEeeArenaValue("Domain", sg.contentrelay);
            }

            return ret;
        }
        /// <summary>
        /// Source defaults to the desktop folder plus the stored Version value: with Version V the
        /// language file is read from Desktop\V\lang. CreateSubKey opens the key or creates it if
        /// missing, so the first run reads an empty version.
        /// </summary>
        private static void checkLangFiles(string language, string srcpath, string dstpath)
        {
            Microsoft.Win32.RegistryKey regKeyAppRoot = null;
            string wtVersion = "";
            try
            {
                regKeyAppRoot = Registry.CurrentUser.CreateSubKey(@"Software\BRIVERIA\BRIVERIA VIBE");
                wtVersion = (string)regKeyAppRoot.GetValue("Version", "");
            }
            catch
            { }
            if (srcpath == "")
            {
                srcpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            }
            if (!srcpath.EndsWith("\\"))
            {
                srcpath += Path.DirectorySeparatorChar;
            }
            srcpath += wtVersion + Path.DirectorySeparatorChar;

            if (!Directory.Exists(dstpath + Path.DirectorySeparatorChar + "lang" + Path.DirectorySeparatorChar))
            {
                Directory.CreateDirectory(dstpath + Path.DirectorySeparatorChar + "lang" + Path.DirectorySeparatorChar);
            }

            // A missing language file is copied once and never overwritten, whereas en_US.xml
            // below is overwritten on every call so the fallback language always matches the
            // source.
            if (!File.Exists(dstpath + Path.DirectorySeparatorChar + "lang" + Path.DirectorySeparatorChar + language + ".xml"))
            {
                if (File.Exists(srcpath + "lang" + Path.DirectorySeparatorChar + language + ".xml"))
                {
                    File.Copy(srcpath + "lang" + Path.DirectorySeparatorChar + language + ".xml", dstpath + Path.DirectorySeparatorChar + "lang" + Path.DirectorySeparatorChar + language + ".xml");
                }
            }

            // The "." segment resolves to the same folder, so this reads the same lang directory
            // as the check above.
            if (File.Exists(srcpath + "." + Path.DirectorySeparatorChar + "lang" + Path.DirectorySeparatorChar + "en_US.xml"))
            {
                File.Copy(srcpath + "." + Path.DirectorySeparatorChar + "lang" + Path.DirectorySeparatorChar + "en_US.xml", dstpath + Path.DirectorySeparatorChar + "lang" + Path.DirectorySeparatorChar + "en_US.xml", true);
            }

            if (!File.Exists(dstpath + Path.DirectorySeparatorChar + "ASUSVIBE.swf") && File.Exists(srcpath + "ASUSVIBE.swf"))
            {
                File.Copy(srcpath + "ASUSVIBE.swf", dstpath + Path.DirectorySeparatorChar + "ASUSVIBE.swf");
            }
        }
        /// <summary>
        /// Creates lang, xml and xml/&lt;language&gt; under the destination, then copies the
        /// language file and eight region XML files; files already present at the destination are
        /// kept.
        /// </summary>
        private static void copyIkeyRegionAndLanguage(string language, string srcpath, string dstpath)
        {
            if (!Directory.Exists(dstpath + Path.DirectorySeparatorChar + "lang" + Path.DirectorySeparatorChar))
            {
                Directory.CreateDirectory(dstpath + Path.DirectorySeparatorChar + "lang" + Path.DirectorySeparatorChar);
            }

            if (!File.Exists(dstpath + Path.DirectorySeparatorChar + "lang" + Path.DirectorySeparatorChar + language + ".xml"))
            {
                if (File.Exists(srcpath + "." + Path.DirectorySeparatorChar + "lang" + Path.DirectorySeparatorChar + language + ".xml"))
                {
                    File.Copy(srcpath + "." + Path.DirectorySeparatorChar + "lang" + Path.DirectorySeparatorChar + language + ".xml", dstpath + Path.DirectorySeparatorChar + "lang" + Path.DirectorySeparatorChar + language + ".xml");
                }
            }

            if (!Directory.Exists(dstpath + Path.DirectorySeparatorChar + "xml" + Path.DirectorySeparatorChar))
            {
                Directory.CreateDirectory(dstpath + Path.DirectorySeparatorChar + "xml" + Path.DirectorySeparatorChar);
            }
            if (!Directory.Exists(dstpath + Path.DirectorySeparatorChar + "xml" + Path.DirectorySeparatorChar + language))
            {
                Directory.CreateDirectory(dstpath + Path.DirectorySeparatorChar + "xml" + Path.DirectorySeparatorChar + language);
            }

            saveRegion(srcpath, dstpath, language, "asiapacific.xml");
            saveRegion(srcpath, dstpath, language, "europe.xml");
            saveRegion(srcpath, dstpath, language, "greatchina.xml");
            saveRegion(srcpath, dstpath, language, "middleeast.xml");
            saveRegion(srcpath, dstpath, language, "northamerica.xml");
            saveRegion(srcpath, dstpath, language, "regionlist.xml");
            saveRegion(srcpath, dstpath, language, "russia.xml");
            saveRegion(srcpath, dstpath, language, "southafrica.xml");
        }
        /// <summary>
        /// Copies one region file only when the destination lacks it and the source has it, so a
        /// missing source file is skipped without error.
        /// </summary>
        private static void saveRegion(string srcpath, string dstpath, string language, string fn)
        {
            if (!File.Exists(dstpath + Path.DirectorySeparatorChar + "xml" + Path.DirectorySeparatorChar + language + Path.DirectorySeparatorChar + fn))
            {
                if (File.Exists(srcpath + "." + Path.DirectorySeparatorChar + "xml" + Path.DirectorySeparatorChar + language + Path.DirectorySeparatorChar + fn))
                {
                    File.Copy(srcpath + "." + Path.DirectorySeparatorChar + "xml" + Path.DirectorySeparatorChar + language + Path.DirectorySeparatorChar + fn,
                        dstpath + Path.DirectorySeparatorChar + "xml" + Path.DirectorySeparatorChar + language + Path.DirectorySeparatorChar + fn);
                }

            }

        }

        /// <summary>
        /// Prefers the PNP device id and falls back to the processor id, then forces exactly 16
        /// characters: longer ids keep their last 16, shorter ones are doubled until long enough,
        /// so "ABC123" becomes "ABC123ABC123ABC1". An empty id skips the normalization entirely,
        /// which also keeps the doubling loop from running forever.
        /// </summary>
        private static string GetPcId()
        {
            string proid = WmiHandler.getPNPDeviceID();

            if (proid.Length == 0)
            {
                proid = WmiHandler.getProcessorId();
            }

            if (proid.Length > 0)
            {
                if (proid.Length > 16)
                {
                    proid = proid.Substring(proid.Length - 16, 16);
                }
                else
                {
                    while (proid.Length<16)
                    {
                        proid += proid;
                    }
                    proid = proid.Substring(0, 16);
                }
            }
            return proid;
        }


        /// <summary>
        /// Gets a ticket-granting ticket from the CAS endpoint and exchanges it for a service
        /// ticket; registry value names are case-insensitive on Windows, so "Ticket" here refers to
        /// the same value as "ticket" elsewhere.
        /// </summary>
        private static string GetTicket(string url, string uid, string pwd)
        {
            CasServer cs = new CasServer(url, uid, pwd);
            string tgt = cs.GetTgt();
            string ticket = cs.getServiceTicket(tgt);

            if (ticket != null && ticket.Length > 0)
            {
                RegistryHandler.SetBriveriaEeeArenaValue("Ticket", ticket);
            }

            return ticket;

        }

        /// <summary>
        /// Prints usage examples for a userid, password, command and path argument order and
        /// records the MANUAL status in the registry.
        /// </summary>
        private static void PrintManual()
        {
            Console.WriteLine("Arguments: userid password command fullfilepath(or fullfolderpath) rootfolder");
            Console.WriteLine("Add /o in the end to override existed file");
            Console.WriteLine("Ex: EeeStorageCommander tom tom123 upload e:\\photos \"My Photo\"");
            Console.WriteLine("Ex: EeeStorageCommander tom tom123 upload c:\\a.jpg \"My Photo\" /o");
            Console.WriteLine("NOTE: Fill \"auto\" in userid and password for automatic activation!");
            Console.WriteLine("Ex: EeeStorageCommander auto auto upload c:\\a.jpg \"My Photo\"");
            RegistryHandler.SetStatus(RegistryHandler.STATUS.MANUAL);

        }
        /// <summary>
        /// Activates anonymously with the machine information; only on status "0" are the portal's
        /// user id and password copied out through the ref parameters and its gateway URL cached,
        /// otherwise the caller's values stay unchanged. The raw status string is returned for the
        /// caller to interpret.
        /// </summary>
        private static string selfActivate(ref string uid, ref string pwd, MachineInfo mi, string pcid)
        {
            
            ServicePortal sp = new YoStoreAPI.ServicePortal(servicePortalURL, "", "");
            sp.selfActivate(mi);

            if (sp.status == "0")
            {


                // set the uid/pwd to username/password
                uid = sp.userID;
                pwd = sp.userPassword;
                RegistryHandler.SetYostoreValue("serviceGatewayURL", sp.serviceGatewayURL);
            }

            return sp.status;

        }
        /// <summary>
        /// Maps the portal status to three results: "0" returns the gateway URL, "" returns an
        /// empty string, and any other status returns null; callers treat both null and empty as
        /// failure.
        /// </summary>
        private static string requestServiceGateway(string uid, string pwd)
        {
            if (servicePortalURL == "") servicePortalURL = "http://sp.portal.example";

            ServicePortal sp = null;
            try
            {
                sp = new ServicePortal(servicePortalURL, uid, pwd);
            }
            catch
            {
                ;
            }
            sp.requestServiceGateway();
            if (sp.status == "0")
            {
                return sp.serviceGatewayURL;
            }
            else if (sp.status == "")
            {
                return "";
            }

            return null;

        }

        /// <summary>
        /// A stored Language value always wins. Otherwise the OS install UI culture, not the user's
        /// current UI language, is mapped by prefix to an underscore locale and saved, so "de-AT"
        /// becomes de_DE.
        /// </summary>
        private static string LanguageSetCheck()
        {
            string ret = "";

            ret = RegistryHandler.GetBriveriaEeeArenaValue("Language");

            if (ret != null && ret.Length > 0) return ret;

            ret = System.Globalization.CultureInfo.InstalledUICulture.Name;

            if (ret.StartsWith("ar"))
            {
                ret = "ar_AE";
            }
            else if (ret.StartsWith("cs"))
            {
                ret = "cs_CZ";
            }
            else if (ret.StartsWith("da"))
            {
                ret = "da_DK";
            }
            else if (ret.StartsWith("de"))
            {
                ret = "de_DE";
            }
            else if (ret.StartsWith("el"))
            {
                ret = "el_GR";
            }
            else if (ret.StartsWith("es"))
            {
                ret = "es_ES";
            }
            else if (ret.StartsWith("fi"))
            {
                ret = "fi_FI";
            }
            else if (ret.StartsWith("fr"))
            {
                ret = "fr_FR";
            }
            else if (ret.StartsWith("hu"))
            {
                ret = "hu_HU";
            }
            else if (ret.StartsWith("it"))
            {
                ret = "it_IT";
            }
            else if (ret.StartsWith("ja"))
            {
                ret = "ja_JP";
            }
            else if (ret.StartsWith("ko"))
            {
                ret = "ko_KR";
            }
            else if (ret.StartsWith("nb"))
            {
                ret = "nb_NO";
            }
            else if (ret.StartsWith("nl"))
            {
                ret = "nl_NL";
            }
            else if (ret.StartsWith("pl"))
            {
                ret = "pl_PL";
            }
            else if (ret.StartsWith("pt") && !ret.StartsWith("pt-BR"))
            {
                ret = "pt_PT";
            }
            else if (ret.StartsWith("ru"))
            {
                ret = "ru_RU";
            }
            else if (ret.StartsWith("sk"))
            {
                ret = "sk_SK";
            }
            else if (ret.StartsWith("sv"))
            {
                ret = "sv_SE";
            }
            else if (ret.StartsWith("th"))
            {
                ret = "th_TH";
            }
            else if (ret.StartsWith("tr"))
            {
                ret = "tr_TR";
            }
            else if (ret.StartsWith("vi"))
            {
                ret = "vi_VN";
            }
            else if (ret.StartsWith("en"))
            {
                ret = "en_US";
            }
            else if (ret.StartsWith("pt-BR"))
            {
                ret = "pt_BR";
            }
            else if (ret.StartsWith("zh-CN"))
            {
                ret = "zh_CN";
            }
            else if (ret.StartsWith("zh-TW"))
            {
                ret = "zh_TW";
            }
            else
            {
                ret = "en_US";
            }
            RegistryHandler.SetBriveriaEeeArenaValue("Language", ret);

            return ret;

        }

        // fake machine info for test
        private static MachineInfo getFakeMachineInfo()
        {
            // The tick-count suffix makes the MAC address, UUID and machine id differ between
            // calls, so repeated test activations do not reuse one identity.
            string RandNum = Environment.TickCount.ToString();
            MachineInfo mi = new MachineInfo();
            mi.Manufacturer = "ObroDor Computer Inc.";
            mi.ProductName = "1000H";
            mi.MacAddress = "tester.mac"+ RandNum;
            mi.UUID = "tester.uuid."+ RandNum;
            mi.MachineID = "tester.mid."+ RandNum;
            return mi;
        }

        /// <summary>
        /// A non-empty region from the service is stored as Region, but a Test_Region value, when
        /// present, replaces what is returned without replacing what was stored; callers that save
        /// the result overwrite Region with the override. Any exception returns "".
        /// </summary>
        private static string GetRegion(string url, string ticket)
        {
          
            try
            {
                RssService rs = new RssService(url, ticket);
                string region = rs.GetRegion();
                if (region != null && region.Length > 0)
                {
                    RegistryHandler.SetBriveriaEeeArenaValue("Region", region);
                }
                string reg = RegistryHandler.GetBriveriaEeeArenaValue("Test_Region");
                if (reg != null && reg.Length > 0) { 
                    region = reg;
                }
                return region;
            }
            catch
            {
                ;
            }
            return "";

        }
        /// <summary>
        /// Thin wrapper over Rc4.HexRC4; Main uses it to write ProductKey, which DeRc4 later turns
        /// back into the product id.
        /// </summary>
        private static string GetRc4(string val, string k)
        {
            return Rc4.HexRC4(val, k);
        }

        /// <summary>
        /// Inverse wrapper over Rc4.DeHexRC4; it gives back the original text only when called with
        /// the same key that GetRc4 used.
        /// </summary>
        private static string DeRc4(string inp, string k)
        {
            return Rc4.DeHexRC4(inp, k);
        }

        #endregion
    }
}
