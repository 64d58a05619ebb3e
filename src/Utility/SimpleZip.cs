/*
 * Unpacks a zip archive into a folder with ZipFile.ExtractToDirectory.
 */
using System;
using System.IO.Compression;

namespace Obsaza.Utility
{
    public class SimpleZip
    {
        public static void Extract(string zip, string folder)
        {
            ZipFile.ExtractToDirectory(zip, folder);
        }
    }
}
