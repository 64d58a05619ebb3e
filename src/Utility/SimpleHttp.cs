/*
 * Wraps WebClient for a GET into a string and for a download into a file, turning any exception
 * into "" or SC_FAILED instead of throwing.
 */
using System;
using System.IO;
using System.Net;

namespace Obsaza.Utility
{
    public class SimpleHttp
    {
        public enum STATUS
        {
            SC_200_OK,
            SC_FAILED
        }

        // the body of the answer, "" when the server can't be reached or answers with an error
        public static string SimplyGet(string url)
        {
            try
            {
                using (WebClient wc = new WebClient())
                {
                    return wc.DownloadString(url);
                }
            }
            catch
            {
                return "";
            }
        }

        public static STATUS SimplyDownload(string url, string folder, string file)
        {
            try
            {
                // Creates the folder and any missing parents first; nothing happens when it
                // already exists.
                Directory.CreateDirectory(folder);
                using (WebClient wc = new WebClient())
                {
                    // For example, folder "C:\d" and file "a.zip" give the path "C:\d\a.zip" on
                    // Windows.
                    wc.DownloadFile(url, folder + Path.DirectorySeparatorChar + file);
                }
                return STATUS.SC_200_OK;
            }
            catch
            {
                return STATUS.SC_FAILED;
            }
        }
    }
}
