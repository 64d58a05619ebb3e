// Stand-in for WMI, a service of the Windows host that is not here (Mono's System.Management
// throws NotImplementedException for every query). It holds only the System.Management members
// that EeeStorageCommander.Handler uses and answers "SELECT prop FROM class" from wmi.txt, the
// sample machine beside this assembly: one "Class.Property=value" a line, one object a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        internal Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get { return properties.ContainsKey(propertyName) ? properties[propertyName] : null; }
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementObjectSearcher
    {
        private string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(queryString, @"^\s*SELECT\s+(\w+)\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new ArgumentException("Invalid query: " + queryString);
            }
            string prefix = m.Groups[2].Value + "." + m.Groups[1].Value + "=";
            string data = Path.Combine(Path.GetDirectoryName(typeof(ManagementObjectSearcher).Assembly.Location), "wmi.txt");

            ManagementObjectCollection result = new ManagementObjectCollection();
            foreach (string line in File.ReadAllLines(data))
            {
                if (line.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    ManagementObject mo = new ManagementObject();
                    mo.properties[m.Groups[1].Value] = line.Substring(prefix.Length);
                    result.Add(mo);
                }
            }
            return result;
        }
    }
}
