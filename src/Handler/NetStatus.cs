/*
 * Checks connectivity by scanning the host's network interfaces on every call, with no cached
 * state.
 */
using System;
using System.Net.NetworkInformation;

namespace EeeStorageCommander.Handler
{
    public class NetStatus
    {
        // connected when a network interface other than the loopback is up
        public static bool IsConnectedToInternet()
        {
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    return true;
                }
            }
            // An empty interface list, or one with only loopback or non-up interfaces, gives
            // false.
            return false;
        }
    }
}
