/*
 * Gives each test its own temporary home and runs the programs there. Machine points HOME and
 * AppData into it, so Mono's registry and the program's folders land inside, and it reads and
 * writes registry values by editing Mono's values.xml files. StandIn starts the server on a free
 * loopback port and waits for its first line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;

namespace EeeMagic.Tests
{
    // a fresh home for each test: Mono's registry (~/.mono/registry), AppData and the Desktop
    public class Machine : IDisposable
    {
        public const string ARENA = @"Software\BRIVERIA\BRIVERIA VIBE";
        public const string YOSTORE = @"Software\YoStore";
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The Guid keeps the homes of tests that run in parallel apart.
        /// </summary>
        public readonly string Home = Path.Combine(Path.GetTempPath(), "eeemagic-" + Guid.NewGuid().ToString("N"));

        public Machine()
        {
            Directory.CreateDirectory(Home);
        }

        // runs the program as a user does and returns what it prints
        public string Run(params string[] args)
        {
            // Each argument is wrapped in double quotes, so one that contains spaces stays whole.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "EeeMagic.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["HOME"] = Home;
            psi.EnvironmentVariables["AppData"] = Path.Combine(Home, "AppData");
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                // Reading all output before WaitForExit keeps a full pipe from stalling the child.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        string ValuesFile(string key)
        {
            // Mono keeps a key as lower-case folders, e.g. ARENA becomes
            // .mono/registry/CurrentUser/software/briveria/briveria vibe/values.xml.
            return Path.Combine(Home, ".mono/registry/CurrentUser", key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
        }

        public string Get(string key, string name)
        {
            string file = ValuesFile(key);
            // A missing file or value gives null, which tells a value that was never written apart
            // from "".
            XElement value = File.Exists(file) ? XElement.Load(file).Elements("value").FirstOrDefault(v => (string)v.Attribute("name") == name) : null;
            return value == null ? null : value.Value;
        }

        public void Set(string key, string name, string data)
        {
            string file = ValuesFile(key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            XElement values = File.Exists(file) ? XElement.Load(file) : new XElement("values");
            // Appends without replacing a value of the same name, and Get keeps returning the
            // first one.
            values.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", "string"), data));
            values.Save(file);
        }

        public void Dispose()
        {
            Directory.Delete(Home, true);
        }
    }

    // the stand-in for the portal, gateway and ticket storage service, on a free port of 127.0.0.1
    public class StandIn : IDisposable
    {
        public readonly string Url;
        readonly Process process;

        public StandIn(string areaId, string region)
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            // The port is held only long enough to learn its number; stopping frees it for the
            // server.
            l.Stop();
            Url = "http://127.0.0.1:" + port;
            process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Machine.Bin, "ServiceStandIn.exe") + "\" " + port + " " + areaId + " " + region) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its listening line, so no request is sent before it
            // is up.
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
