using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using NLog;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// contains function to anonymize predictable paths which contains sensible information
    /// </summary>
    public static class TallatixPathAnonymizer
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Checks @path for a "\tallatix\" directory. The directories before it are replaced by XXX
        /// unless they are well known system directories, the part from "\tallatix\" on is kept.
        /// e.g.
        /// - C:\users\[username]\tallatix\setup\Setup.msi
        /// => C:\XXX\XXX\tallatix\setup\Setup.msi
        ///
        /// Paths without such a directory keep only the drive and the filename, all directories in between are replaced by XXX.
        /// </summary>
        public static string Anonymize(string path)
        {
            // Blank input gives an empty string rather than "anonymizedPath", so empty values stay
            // recognisable in logs.
            if (String.IsNullOrWhiteSpace(path))
            {
                // leave null or empty values to prevent that generic path replacement occurs
                return string.Empty;
            }

            try
            {
                //replace alt directory separator for support of all paths using unix style notation
                path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

                // Marker is "\tallatix\". The match is case-insensitive and excludes a directory
                // only named similarly, such as "\tallatixx\".
                var tallatixMarker = string.Format("{0}tallatix{1}", Path.DirectorySeparatorChar, Path.DirectorySeparatorChar);
                var systemDrive = Path.GetPathRoot(path);

                // A bare root such as "C:\" contains nothing sensitive and is returned unchanged.
                if (string.Equals(path, systemDrive, StringComparison.CurrentCultureIgnoreCase))
                {
                    return path;
                }

                if (!path.ToLower().Contains(tallatixMarker))
                {
                    logger.Warn("Unable to anonymize path correctly.");
                    // Example: "C:\Users\bob\a.txt" splits into ["C:","Users","bob","a.txt"] and
                    // becomes "C:\XXX\XXX\a.txt". A relative path has an empty root, so its first
                    // real directory is dropped too.
                    var fragments = path.TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);

                    //replace the whole path if there is only one directory
                    if (fragments.Length == 1)
                    {
                        // A single fragment, such as a bare file name, can't be split into drive
                        // and file, so the whole value is replaced.
                        return "anonymizedPath";
                    }
                    // just take the filename and XXX the rest if it is possible that we have a sensitive path
                    path = systemDrive;

                    //skip the first path fragment as it is the drive letter and last as it is the filename
                    for (int i = 1; i < fragments.Length - 1; i++)
                    {
                        path = Path.Combine(path, "XXX");
                    }
                    path = Path.Combine(path, fragments.Last());
                    return path;
                }
                string anonymizedPath;
                // The last occurrence is used, so everything before the innermost marker is
                // masked. The portion from the marker onwards, including the file name, is kept
                // verbatim.
                var markerAndAfter = path.Substring(path.LastIndexOf(tallatixMarker, StringComparison.CurrentCultureIgnoreCase));
                var fragmentsBeforeMarker = path.Substring(0, path.LastIndexOf(tallatixMarker, StringComparison.CurrentCultureIgnoreCase))
                    .Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar },
                        StringSplitOptions.RemoveEmptyEntries);

                anonymizedPath = systemDrive;

                foreach (var split in fragmentsBeforeMarker)
                {
                    //ignore driveletter of systemdrive because we already replaced is
                    if (!split.Equals(systemDrive.Trim(Path.DirectorySeparatorChar), StringComparison.CurrentCultureIgnoreCase))
                    {
                        //check paths for known directory names before "\tallatix\" which does not contain
                        // sensible data and could be helpful for debugging
                        if (split.Equals("ProgramData", StringComparison.CurrentCultureIgnoreCase)
                            || split.Equals("Program Files (x86)", StringComparison.CurrentCultureIgnoreCase)
                            || split.Equals("Program Files", StringComparison.CurrentCultureIgnoreCase))
                        {
                            anonymizedPath = Path.Combine(anonymizedPath, split);
                        }
                        else
                        {
                            //no known path found, assume that this is a sensitive location
                            anonymizedPath = Path.Combine(anonymizedPath, "XXX");
                        }
                    }
                }
                // The leading separator is trimmed because Path.Combine treats a rooted second
                // argument as a new path and would discard the prefix.
                anonymizedPath = Path.Combine(anonymizedPath, markerAndAfter.TrimStart(Path.DirectorySeparatorChar));
                return anonymizedPath;
            }
            catch (Exception e)
            {
                // On any failure the whole path is replaced, so the raw path never reaches the
                // log.
                logger.Error("Error during anonymizing path. Therefore anonymize it completely for data protection. " + e.Message);
                return "anonymizedPath";
            }
        }
    }
}
