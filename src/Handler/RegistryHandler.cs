/*
 * Keeps the program's settings as strings under three HKEY_CURRENT_USER keys, which CreateSubKey
 * opens, creating any that are missing, once, when the class is first used. Every getter passes ""
 * as GetValue's default, so an absent value reads as "". The account pair goes through Rc4 into
 * hex, so GetUid and GetPwd recover plain text only with the productId that PutUidPwd was given.
 */
using System;
using Microsoft.Win32;
using Obsaza.Utility;

namespace EeeStorageCommander.Handler
{
    public class RegistryHandler
    {
        /// <summary>
        /// SetStatus stores the member's name, so "MANUAL" is the text written to Status.
        /// </summary>
        public enum STATUS
        {
            MANUAL
        }

        #region keys
        public static RegistryKey regKeyAppArena = Registry.CurrentUser.CreateSubKey(@"Software\BRIVERIA\BRIVERIA VIBE");
        private static RegistryKey regKeyYostore = Registry.CurrentUser.CreateSubKey(@"Software\YoStore");
        private static RegistryKey regKeySmartAssist = Registry.CurrentUser.CreateSubKey(@"Software\BRIVERIA\SmartAssist");
        #endregion

        #region values
        public static string GetYostoreValue(string name)
        {
            return Convert.ToString(regKeyYostore.GetValue(name, ""));
        }

        public static void SetYostoreValue(string name, string value)
        {
            regKeyYostore.SetValue(name, value);
        }

        public static string GetBriveriaEeeArenaValue(string name)
        {
            return Convert.ToString(regKeyAppArena.GetValue(name, ""));
        }

        public static void SetBriveriaEeeArenaValue(string name, string value)
        {
            regKeyAppArena.SetValue(name, value);
        }

        public static string GetBriveriaSmartAssistValue(string name)
        {
            return Convert.ToString(regKeySmartAssist.GetValue(name, ""));
        }

        public static void SetBriveriaSmartAssistValue(string name, string value)
        {
            regKeySmartAssist.SetValue(name, value);
        }

        public static void SetStatus(STATUS status)
        {
            SetBriveriaEeeArenaValue("Status", status.ToString());
        }
        #endregion

        #region account
        // the account is kept in USERID and USERPASSWORD, each RC4-encrypted under the product id
        public static void PutUidPwd(string uid, string pwd, string productId)
        {
            SetYostoreValue("USERID", Rc4.HexRC4(uid, productId));
            SetYostoreValue("USERPASSWORD", Rc4.HexRC4(pwd, productId));
        }

        public static string GetUid(string productId)
        {
            // A USERID that was never set reads as "", which has no hex pairs and so decodes to
            // "".
            return Rc4.DeHexRC4(GetYostoreValue("USERID"), productId);
        }

        public static string GetPwd(string productId)
        {
            return Rc4.DeHexRC4(GetYostoreValue("USERPASSWORD"), productId);
        }
        #endregion
    }
}
