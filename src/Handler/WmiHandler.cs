/*
 * Runs single-property WMI queries and reduces each to one trimmed string; the disk and processor
 * shortcuts are built on the same Query.
 */
using System;
using System.Management;

namespace EeeStorageCommander.Handler
{
    public class WmiHandler
    {
        public static string getPNPDeviceID()
        {
            return Query("PNPDeviceID", "Win32_DiskDrive");
        }

        public static string getProcessorId()
        {
            return Query("ProcessorId", "Win32_Processor");
        }

        // the first value that WMI gives for the property, "" when it gives none
        internal static string Query(string property, string wmiClass)
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass);
                foreach (ManagementObject mo in searcher.Get())
                {
                    object value = mo[property];
                    // Objects whose value is null or only whitespace are skipped, so the first
                    // non-blank one wins, such as the first adapter that has a MAC address.
                    if (value != null && value.ToString().Trim().Length > 0)
                    {
                        return value.ToString().Trim();
                    }
                }
            }
            catch
            {
                // Any WMI failure, such as an unknown class or property, ends in the same "" as an
                // empty result.
                ;
            }
            return "";
        }
    }
}
