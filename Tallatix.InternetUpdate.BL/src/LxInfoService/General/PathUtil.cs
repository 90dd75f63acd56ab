using System;
using System.IO;

namespace LxInfoService.General
{
    /// <summary>
    /// Splits on both '/' and '\' by hand so that characters Path would reject do not throw; for
    /// example "C:\a/b.txt" gives "b.txt".
    /// </summary>
    public class PathUtil
    {
        // Reliably retrieve the filename as Path objects expects no invalid chars
        public static string GetFileName(string fullPath)
        {
            int lastPathDelimiter = fullPath.LastIndexOfAny(new char[] { '/', '\\' });

            // With no delimiter the input comes back unchanged; a trailing delimiter gives an
            // empty string.
            if (lastPathDelimiter != -1)
                return fullPath.Substring(lastPathDelimiter + 1);
            
            return fullPath;
        }
    }
}
