/*
 * Holds the hardware facts gathered for activation, each "" until set, and ToString joins them in
 * declaration order with "||" between.
 */
using System;

namespace EeeStorageCommander.Entity
{
    public class MachineInfo
    {
        public string Manufacturer = "";
        public string ProductName = "";
        public string MacAddress = "";
        public string UUID = "";
        public string MachineID = "";

        public override string ToString()
        {
            return Manufacturer + "||" + ProductName + "||" + MacAddress + "||" + UUID + "||" + MachineID;
        }
    }
}
