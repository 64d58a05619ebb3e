using System;

namespace Obsaza.Utility
{
    public class VersionChecker
    {
        // true when the installed version is not older than the offered one
        public static bool isNew(string installed, string offered)
        {
            Version i, o;
            if (!Version.TryParse(installed, out i)) return false;
            if (!Version.TryParse(offered, out o)) return true;
            return i >= o;
        }
    }
}
