/*
 * Fills a MachineInfo from WMI with one query per field, each through WmiHandler.Query, so any
 * field WMI can't supply stays "".
 */
using System;
using EeeStorageCommander.Entity;

namespace EeeStorageCommander.Handler
{
    public class MachineInfoHandler
    {
        public static MachineInfo getMachineInfo()
        {
            MachineInfo mi = new MachineInfo();
            mi.Manufacturer = WmiHandler.Query("Manufacturer", "Win32_ComputerSystem");
            mi.ProductName = WmiHandler.Query("Model", "Win32_ComputerSystem");
            mi.MacAddress = WmiHandler.Query("MACAddress", "Win32_NetworkAdapterConfiguration");
            mi.UUID = WmiHandler.Query("UUID", "Win32_ComputerSystemProduct");
            // MachineID is the processor id, not a board or disk value.
            mi.MachineID = WmiHandler.getProcessorId();
            return mi;
        }
    }
}
