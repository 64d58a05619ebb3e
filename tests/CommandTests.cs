/*
 * Runs EeeMagic.exe as a separate process in a fresh Machine home and checks what it prints and
 * what it leaves in the Mono registry and folders. Commands that reach servers run against a
 * StandIn started inside the test, and Activate is the shared step that points the program at it.
 * Printed answers and some stored values are RC4 hex under KEY, while the account pair is under
 * PCID.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using Obsaza.Utility;
using Xunit;

namespace EeeMagic.Tests
{
    public class CommandTests : IDisposable
    {
        // the PC id from stubs/Wmi/wmi.txt: the last 16 characters of its PNPDeviceID
        const string PCID = "2A1B3C4D&0&0.0.0";
        /// <summary>
        /// The key under which the program RC4-encrypts its printed answers and the ProductKey and
        /// CmdRS values.
        /// </summary>
        const string KEY = "RC4_KEY_PLACEHOLDER";
        /// <summary>
        /// xUnit builds a new instance for each test and calls Dispose after it, so every test gets
        /// its own home, deleted afterwards.
        /// </summary>
        readonly Machine m = new Machine();

        public void Dispose()
        {
            m.Dispose();
        }

        string WorkFolder
        {
            get { return Path.Combine(m.Home, "AppData", "Briveria", "BRIVERIA Vibe"); }
        }

        [Fact]
        public void BareCallStoresThePcIdAndMakesTheWorkFolder()
        {
            int ticks;
            // With no arguments the program prints a number and stores the PC id both in plain
            // text and as ProductKey under KEY.
            Assert.True(int.TryParse(m.Run(), out ticks));
            Assert.Equal(PCID, m.Get(Machine.ARENA, "DEBUG_MID"));
            Assert.Equal(PCID, Rc4.DeHexRC4(m.Get(Machine.ARENA, "ProductKey"), KEY));
            Assert.True(Directory.Exists(WorkFolder));
        }

        [Fact]
        public void GetLanguageCopiesTheFrontEndFiles()
        {
            string desktop = Path.Combine(m.Home, "Desktop", "1.0.0");
            m.Set(Machine.ARENA, "Version", "1.0.0");
            m.Set(Machine.ARENA, "Language", "de_DE");
            // The first run has nothing to copy and still prints a 0 or 1 line followed by the
            // stored language.
            Assert.Matches("^[01]\nde_DE$", m.Run("/getlanguage", "1"));

            Directory.CreateDirectory(Path.Combine(desktop, "lang"));
            File.WriteAllText(Path.Combine(desktop, "lang", "de_DE.xml"), "<de/>");
            File.WriteAllText(Path.Combine(desktop, "lang", "en_US.xml"), "<en/>");
            File.WriteAllText(Path.Combine(desktop, "ASUSVIBE.swf"), "swf");
            // Once Desktop/<Version> holds the lang files and the swf, the same call copies them
            // into WorkFolder; the version comes from the Version value set above.
            Assert.Matches("^[01]\nde_DE$", m.Run("/getlanguage", "1"));
            Assert.Equal("<de/>", File.ReadAllText(Path.Combine(WorkFolder, "lang", "de_DE.xml")));
            Assert.Equal("<en/>", File.ReadAllText(Path.Combine(WorkFolder, "lang", "en_US.xml")));
            Assert.True(File.Exists(Path.Combine(WorkFolder, "ASUSVIBE.swf")));
        }

        [Fact]
        public void ConnectionStatusPrintsOneOrZero()
        {
            Assert.Matches("^[01]$", m.Run("/connectionstatus", "1"));
        }

        [Fact]
        public void MachineInformationPrintsTheMachineFromWmi()
        {
            // The expected fields are the sample values in MachineInfo order; the last is the
            // processor id.
            Assert.Equal("Sample Computer Inc.||SC-1000||00:11:22:33:44:55||6F1A2B3C-4D5E-6F70-8192-A3B4C5D6E7F8||BFEBFBFF000106C2",
                m.Run("/machineinformation", "1"));
        }

        [Fact]
        public void GetHeaderWritesTheHeaderToCmdRS()
        {
            m.Set(Machine.ARENA, "Version", "1.0.0");
            // Prints nothing and writes the header to CmdRS; OS is matched loosely because it
            // depends on the host.
            Assert.Equal("", m.Run("/getHeader", "1"));
            Assert.Matches(@"^VER:1\.0\.0\|\|OS:.+\|\|MF:Sample Computer Inc\.\|\|PD:SC-1000$", Rc4.DeHexRC4(m.Get(Machine.ARENA, "CmdRS"), KEY));
        }

        [Fact]
        public void GetLStrPrintsTheStoredAccount()
        {
            // The account is stored as RegistryHandler.PutUidPwd would store it, with PCID as the
            // product id.
            m.Set(Machine.YOSTORE, "USERID", Rc4.HexRC4("tom", PCID));
            m.Set(Machine.YOSTORE, "USERPASSWORD", Rc4.HexRC4("tom123", PCID));
            // The output is unwrapped in reverse order: RC4 hex under KEY, then URL encoding, then
            // Base64 of UTF-8 XML.
            string encrypted = HttpUtility.UrlDecode(Rc4.DeHexRC4(m.Run("/GetLStr", "1"), KEY));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(encrypted)));
            Assert.Equal("tom", doc.SelectSingleNode("/authen/userid").InnerText);
            Assert.Equal("tom123", doc.SelectSingleNode("/authen/hashpwd").InnerText);
            Assert.NotEmpty(doc.SelectSingleNode("/authen/time").InnerText);
        }

        static string[] Activate(Machine mc, StandIn s)
        {
            mc.Set(Machine.YOSTORE, "servicePortalURL", s.Url);
            // The answer has five "||"-separated fields: status, user id, password, language and
            // gateway URL.
            return Rc4.DeHexRC4(mc.Run("/selfactivation", PCID, "KEY1"), KEY).Split(new string[] { "||" }, StringSplitOptions.None);
        }

        [Fact]
        public void SelfActivationMakesAnAccountAndReusesIt()
        {
            string[] first;
            using (StandIn s = new StandIn("1", "europe"))
            {
                first = Activate(m, s);
                Assert.Equal("0", first[0]);
                Assert.StartsWith("@@", first[1]);
                Assert.Equal(new string[] { "en_US", s.Url + "/gateway/" }, new string[] { first[3], first[4] });
                Assert.Equal(first[1], Rc4.DeHexRC4(m.Get(Machine.YOSTORE, "USERID"), PCID));
                Assert.Equal(first[2], Rc4.DeHexRC4(m.Get(Machine.YOSTORE, "USERPASSWORD"), PCID));
                Assert.Equal(s.Url + "/rss/", m.Get(Machine.ARENA, "RssService"));
                Assert.Equal(s.Url + "/relay/", m.Get(Machine.ARENA, "Domain"));
                Assert.Equal("europe", m.Get(Machine.ARENA, "Region"));
                Assert.Equal(32, m.Get(Machine.ARENA, "ticket").Length);

                // A second activation on the same machine returns the same five fields, so no new
                // account is made.
                Assert.Equal(first, Activate(m, s));
            }
            using (Machine fresh = new Machine())
            {
                fresh.Set(Machine.YOSTORE, "servicePortalURL", first[4]);
                Assert.Equal("-999||-||-||-||-", Rc4.DeHexRC4(fresh.Run("/selfactivation", PCID, "KEY1"), KEY));
            }
        }

        [Fact]
        public void UpdateLoginRenamesOnlyAnActivatedAccount()
        {
            // Without an activated account, /updatelogin prints nothing.
            Assert.Equal("", m.Run("/updatelogin", "1", "tom", "tom123", "third"));
            using (StandIn s = new StandIn("1", "europe"))
            using (Machine other = new Machine())
            {
                string[] mine = Activate(m, s);
                string[] taken = Activate(other, s);
                Assert.Equal("2", m.Run("/updatelogin", "1", taken[1], "x", "y"));
                Assert.Equal(mine[1], Rc4.DeHexRC4(m.Get(Machine.YOSTORE, "USERID"), PCID));

                Assert.Equal("0", m.Run("/updatelogin", "1", "tom", "tom123", "third"));
                Assert.Equal("tom", Rc4.DeHexRC4(m.Get(Machine.YOSTORE, "USERID"), PCID));
                Assert.Equal("tom123", Rc4.DeHexRC4(m.Get(Machine.YOSTORE, "USERPASSWORD"), PCID));
                Assert.Equal("", m.Get(Machine.YOSTORE, "serviceGatewayURL"));
                Assert.Equal("", m.Run("/updatelogin", "1", "tom2", "x", "y"));
            }
        }

        [Fact]
        public void LoginTestStoresOnlyAnAccountThatLogsIn()
        {
            using (StandIn s = new StandIn("1", "europe"))
            using (Machine other = new Machine())
            {
                string[] account = Activate(other, s);
                m.Set(Machine.YOSTORE, "servicePortalURL", s.Url);
                // A wrong password prints 0 and stores nothing; Get gives null because the value
                // was never written.
                Assert.Equal("0", m.Run("/loginTest", "1", account[1], "wrong"));
                Assert.Null(m.Get(Machine.YOSTORE, "USERID"));

                Assert.Equal("1", m.Run("/loginTest", "1", account[1], account[2]));
                Assert.Equal(account[1], Rc4.DeHexRC4(m.Get(Machine.YOSTORE, "USERID"), PCID));
                Assert.Equal(account[2], Rc4.DeHexRC4(m.Get(Machine.YOSTORE, "USERPASSWORD"), PCID));
                Assert.Equal(32, m.Get(Machine.ARENA, "ticket").Length);
            }
        }

        [Fact]
        public void GetEeeStorageAccountInfoSetsTheServiceArea()
        {
            using (StandIn s = new StandIn("7", "asiapacific"))
            {
                Activate(m, s);
                // Region is blanked so that the asiapacific value seen afterwards must have been
                // fetched again.
                m.Set(Machine.ARENA, "Region", "");
                Assert.Equal("1", m.Run("/geteeestorageaccountinfo", "1"));
                // Area id 7 appears in both URLs padded to two digits.
                Assert.Equal("http://gs07.storage.example/", m.Get(Machine.ARENA, "RssServiceU"));
                Assert.Equal("http://s07.relay.example/", m.Get(Machine.ARENA, "DomainU"));
                Assert.Equal(s.Url + "/rss/", m.Get(Machine.ARENA, "RssService"));
                Assert.Equal("asiapacific", m.Get(Machine.ARENA, "Region"));
            }
        }
    }
}
