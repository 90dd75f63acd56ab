using System;
using System.IO;
using System.Linq;
using System.Text;
using NLog;

namespace Tallatix.InternetUpdate.BL.General
{
    /// <summary>
    /// Static helper for INI-style files: sections in square brackets, one key=value per line.
    /// </summary>
    public static class Ldc
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public struct Keys
        {
            public const string RedirectURL = @"RedirURL";
            public const string LocalURL = @"LocalURL";
            public const string Installiert = @"Installiert";
            public const string QuotaDiced = @"QuotaDiced";
            public const string Download = @"Download";
            public const string Update = @"Update";
        }

        /// <summary>
        /// Reads the value for the key from the explizit section in the Ldc-file.
        /// </summary>
        /// <param name="section">Section from where to read the value for the given key.</param>
        /// <param name="key">Key to get the value for.</param>
        /// <param name="defaultValue">Default value to return, if the key wasn't found.</param>
        /// <returns>Returns the defaultValue if the key wasn't found, otherwise the value for the given key.</returns>
        public static string Read(string section, string key, string ldcFilePath, string defaultValue = "")
        {
            try
            {
                var lines = File.ReadAllLines(ldcFilePath, Encoding.GetEncoding("iso-8859-1"));
                var curSection = "";
                foreach (var line in lines)
                {
                    // A header line must start with '[' and end with ']' exactly, so indented or
                    // trailing-space headers are read as ordinary lines.
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        curSection = line;
                        continue;
                    }

                    // Section names match case-insensitively, but the key comparison below is
                    // exact and case-sensitive.
                    if (!curSection.Equals("[" + section + "]", StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    // Splitting at the first '=' only keeps any later '=' in the value, e.g.
                    // "A=b=c" gives "b=c".
                    var split = line.Split(new[] { '=' }, 2);
                    if (split.Length >= 1 && split[0] == key)
                    {
                        // A key line with no '=' counts as found and returns defaultValue instead
                        // of searching further.
                        return split.Length >= 2 ? split[1] : defaultValue;
                    }
                }
            }
            catch (Exception exc)
            {
                // Nulls are swapped for empty strings only so the log message can be built; the
                // exception is still rethrown.
                section = section ?? string.Empty;
                key = key ?? string.Empty;
                ldcFilePath = ldcFilePath ?? string.Empty;
                defaultValue = defaultValue ?? string.Empty;
                Logger.Error(exc, "Error while trying to read from LDC. Section: '" + section + "', key: '" + key + "', ldcFilePath: '" + ldcFilePath + "', defaultValue: '" + defaultValue + "'");
                throw;
            }

            // Reached when the key is absent or the section never appears.
            return defaultValue;
        }

        public static void Write(string ldcFile, string keyToWrite, string valueToWrite, string sectionToWrite)
        {
            // Write only updates existing files and never creates one.
            if (!File.Exists(ldcFile))
            {
                Logger.Error("Unable to write in LdcFile " + ldcFile + ", because file not found.");
                throw new FileNotFoundException("Unable to write in LdcFile " + ldcFile + ", because file not found.");
            }

            var rawData = File.ReadAllLines(ldcFile, Encoding.GetEncoding("iso-8859-1")).ToList();

            string sectionName = string.Empty;
            int insertIndex = -1;
            bool keyWritten = false;
            for (int idx = 0; idx < rawData.Count; ++idx)
            {
                string line = rawData[idx];
                // Section names are compared without brackets here, unlike Read, which compares
                // the bracketed form.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // The target section ends here without a blank line.
                    if (insertIndex < 0 && sectionName.Equals(sectionToWrite, StringComparison.OrdinalIgnoreCase))
                    {
                        insertIndex = idx;
                    }
                    sectionName = line.Trim(new[] { '[', ']' });
                }
                else
                if (string.IsNullOrWhiteSpace(line) && sectionName.Equals(sectionToWrite, StringComparison.OrdinalIgnoreCase))
                {
                    //insert key before empty line at bottom, unless the key follows further down
                    if (insertIndex < 0)
                    {
                        insertIndex = idx;
                    }
                }
                else
                if (sectionName.Equals(sectionToWrite, StringComparison.OrdinalIgnoreCase) &&
                    line.Trim().StartsWith(keyToWrite + "=", StringComparison.OrdinalIgnoreCase))
                {
                    // write value for key; only the first match is changed.
                    rawData[idx] = keyToWrite + "=" + valueToWrite;
                    keyWritten = true;
                    break;
                }
            }

            // A new key goes to the first blank line or the end of its section; a missing section
            // is appended to the file.
            if (!keyWritten)
            {
                if (insertIndex < 0 && !sectionName.Equals(sectionToWrite, StringComparison.OrdinalIgnoreCase))
                {
                    rawData.Add("[" + sectionToWrite + "]");
                }
                rawData.Insert(insertIndex < 0 ? rawData.Count : insertIndex, keyToWrite + "=" + valueToWrite);
            }

            try
            {
                // The whole file is rewritten even when no line changed.
                File.WriteAllLines(ldcFile, rawData, Encoding.GetEncoding("iso-8859-1"));
            }
            catch (Exception exc)
            {
                Logger.Error("Unable to write to Ldc-File " + ldcFile + ". " + exc.Message);
                throw new IOException("Unable to write to Ldc-File " + ldcFile + ". " + exc.Message);
            }
        }
    }
}
