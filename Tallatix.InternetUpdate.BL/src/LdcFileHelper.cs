/*
 * Reads and writes INI-style LDC files in ISO-8859-1, where sections are bracketed lines and
 * entries are key=value lines. Lookups stream the file and stop early, while writes rebuild the
 * whole file through a temporary copy. Each method catches its own exceptions, logs them and
 * returns a default value, an array or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NLog;
using LogManager = NLog.LogManager;

namespace Tallatix.InternetUpdate.BL
{
    public class LdcFileHelper
    {
        /// <summary>
        /// Returns the text after the first '=' of the first line in section lpAppName that starts
        /// with lpKeyName and '=', or lpDefault when the file, section or key is missing or reading
        /// fails.
        /// </summary>
        public static string GetValueByKey(string lpAppName, string lpKeyName, string lpDefault, string lpFileName)
        {
            var retVal = lpDefault;
            try
            {
                if (!File.Exists(lpFileName))
                {
                    throw new FileNotFoundException("LDC file not found - ", lpFileName);
                }
                var inSection = false;
                foreach (var line in File.ReadLines(lpFileName, Encoding.GetEncoding("iso-8859-1")))
                {
                    var entryString = line.Trim();
                    // comment lines are skipped
                    if (entryString.StartsWith(";"))
                    {
                        continue;
                    }
                    // check for empty lines or the next section after the searched entry
                    if (String.IsNullOrEmpty(entryString) || (inSection && entryString.StartsWith("[") && entryString.EndsWith("]")))
                    {
                        // Blank lines before the section are skipped, but after the section header
                        // a blank line or the next header ends the search, so a key placed after a
                        // blank line within its section is not found.
                        if (!inSection) { continue; }
                        LogManager.GetCurrentClassLogger().Debug("The key '" + lpKeyName + "' was not found in section '" + lpAppName + "'.");
                        break;
                    }
                    // Section and key names are compared case-insensitively.
                    if (entryString.Equals("[" + lpAppName + "]", StringComparison.OrdinalIgnoreCase))
                    {
                        inSection = true;
                    }
                    else if (inSection && entryString.StartsWith(lpKeyName + "=", StringComparison.OrdinalIgnoreCase))
                    {
                        retVal = entryString.Split(new[] { '=' }, 2)[1];
                        LogManager.GetCurrentClassLogger().Info("GetValueByKey succceeded with the returned value - '" + retVal + "' in section '" + lpAppName + "' and key '" + lpKeyName + "'.");
                        break;
                    }
                }
                if (!inSection)
                {
                    LogManager.GetCurrentClassLogger().Warn("GetValueByKey failed");
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e, "GetValueByKey failed. Exception: '" + e.Message + "'");
            }
            return retVal;
        }

        public static string[] GetSectionNames(string lpFileName)
        {
            var sectionNames = new List<string>();
            try
            {
                if (!File.Exists(lpFileName))
                {
                    throw new FileNotFoundException("LDC file not found - ", lpFileName);
                }

                foreach (var line in File.ReadLines(lpFileName, Encoding.GetEncoding("iso-8859-1")))
                {
                    var entryString = line.Trim();
                    if (entryString.StartsWith("[") && entryString.EndsWith("]"))
                    {
                        // Returns the names of all bracketed lines, trimmed inside the brackets,
                        // in file order and with duplicates kept.
                        sectionNames.Add(entryString.Substring(1, entryString.Length - 2).Trim());
                    }
                }
                LogManager.GetCurrentClassLogger().Trace("GetSectionNames succceeded");
            }
            catch (Exception e)
            {
                // If reading fails partway, the names collected up to that point are still
                // returned.
                LogManager.GetCurrentClassLogger().Warn(e, "GetSectionNames failed. Exception: '" + e.Message + "'");
            }
            return sectionNames.ToArray();
        }

        /// <summary>
        /// Within the section an existing key line is replaced; otherwise the entry is inserted
        /// before the section's first empty line or the next header, and a missing section is
        /// appended together with the entry. A null lpString writes "Key=" because concatenation
        /// treats null as empty.
        /// </summary>
        public static bool WriteKeyValuePair(string lpAppName, string lpKeyName, string lpString,
            string lpFileName)
        {
            var retVal = false;
            string storagePath = null;
            try
            {
                storagePath = Path.GetTempFileName();
                var lines = new List<string>();

                var inSection = false;
                var contentWritten = false;

                if (!File.Exists(lpFileName))
                {
                    throw new FileNotFoundException("LDC file not found - ", lpFileName);
                }
                foreach (var line in File.ReadAllLines(lpFileName, Encoding.GetEncoding("iso-8859-1")))
                {
                    var entryString = line.Trim();
                    // A repeated header for the same section re-enters it, and a key line found
                    // there is replaced as well.
                    if (entryString.Equals("[" + lpAppName + "]", StringComparison.OrdinalIgnoreCase))
                    {
                        inSection = true;
                        lines.Add(line);
                        continue;
                    }

                    if (inSection)
                    {
                        if (line.StartsWith(lpKeyName + "=", StringComparison.OrdinalIgnoreCase))
                        {
                            lines.Add(lpKeyName + "=" + lpString);
                            contentWritten = true;
                            inSection = false;
                            continue;
                        }

                        // get to the next empty line or the next section
                        if ((!contentWritten) && (string.IsNullOrEmpty(line) || (entryString.StartsWith("[") && entryString.EndsWith("]"))))
                        {
                            // Only a truly empty line counts, not one holding spaces. Example:
                            // writing B=2 into "[Header]", "A=1", "", "[X]" gives "[Header]",
                            // "A=1", "B=2", "", "[X]".
                            lines.Add(lpKeyName + "=" + lpString);
                            contentWritten = true;
                            inSection = false;
                        }
                    }
                    lines.Add(line);
                }

                // Inc PROD181988, the section was not found while reading ini files.
                // creating a new section and adding the key here 
                if (!inSection && !contentWritten)
                {
                    // inSection is still true here only when the section was found but the file
                    // ended inside it without a blank line, and then no new header is added.
                    lines.Add("[" + lpAppName + "]");
                }

                // it is possible that the entry was not in the file before. so append it here
                if (!contentWritten)
                {
                    lines.Add(lpKeyName + "=" + lpString + "\n");
                }

                // The new content is written to the temporary file first and then copied over the
                // target with overwrite.
                File.WriteAllLines(storagePath, lines, Encoding.GetEncoding("iso-8859-1"));
                File.Copy(storagePath, lpFileName, true);
                File.Delete(storagePath);

                retVal = true;
                LogManager.GetCurrentClassLogger().Trace("WritePrivateProfileString succceeded");
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Warn(e, "WritePrivateProfileString failed. Exception: '" + e.Message + "'");
                // The temporary file is created before the existence check, so it is removed here
                // even when the target was missing.
                if (storagePath != null)
                {
                    File.Delete(storagePath);
                }
            }
            return retVal;
        }
    }
}
