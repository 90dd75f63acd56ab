/*
 * Judges an LDCFile by two checks, an absolute, well-formed download URL and a matching pair of
 * start and end markers, and each check logs a warning when it fails.
 */
using System;
using System.Linq;


namespace Tallatix.InternetUpdate.BL
{
    public class LDCFileValidation
    {
        public static bool IsLdcCorrupted(LDCFile ldcFile)
        {
            // The && short-circuits, so when the URL check fails the section check is neither run
            // nor logged.
            return !(IsValidDownloadUrlFromLdc(ldcFile) && IsLdcComplete(ldcFile));
        }

        public static bool IsValidDownloadUrlFromLdc(LDCFile ldcFile)
        {
            var isValid = Uri.IsWellFormedUriString(ldcFile.GetLdcDownloadUrlRoot(), UriKind.Absolute);
            if (!isValid)
            {
                NLog.LogManager.GetCurrentClassLogger().Warn("LDC file has invalid download URL.[{0}]", ldcFile);
            }
            return isValid;
        }

        public static bool IsLdcComplete(LDCFile ldcFile)
        {
            var sections = ldcFile.GetSectionNames();
            var containStartSection = sections.Contains(LDCFile.LdcStartSection);
            var containEndSection = sections.Contains(LDCFile.LdcEndSection);
            // Both markers or neither count as complete; exactly one, e.g. ~LDC_Start without
            // ~LDC_End, counts as incomplete.
            var isValid = (containStartSection && containEndSection) || (!(containStartSection || containEndSection));

            if (!isValid)
            {
                NLog.LogManager.GetCurrentClassLogger().Warn("LDC file is not complete.[{0}]", ldcFile);
            }
            return isValid;
        }
    }
}
