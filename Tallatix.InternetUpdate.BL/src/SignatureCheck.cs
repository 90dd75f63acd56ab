/*
 * Accepts a file only when its embedded signature passes the WinTrust check and the signer
 * certificate matches one of the subject and issuer pairs in WhiteList; the path is anonymized
 * before it is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using NLog;
using Security.WinTrust;
using LogManager = NLog.LogManager;

namespace Tallatix.InternetUpdate.BL
{
    class SignatureCheck
    {
        #region Privates
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Each pair is a required certificate subject common name and a text that must appear in
        /// the issuer name; one subject may be listed with several issuers.
        /// </summary>
        private static readonly List<Tuple<string, string>> WhiteList = new List<Tuple<string, string>>
        {
            Tuple.Create("Lannetra-Tallatix GmbH & Co. KG", "Symantec"),
            Tuple.Create("Lannetra-Tallatix GmbH & Co. KG", "VeriSign"),
            Tuple.Create("Lannetra-Tallatix GmbH & Co. KG", "Comodo"),
            Tuple.Create("Lannetra-Tallatix GmbH & Co. KG", "Sectigo"),
            Tuple.Create("B+S Banksysteme Aktiengesellschaft", "Symantec"),
            Tuple.Create("Lannetra-Tallatix GmbH & Co. KG", "Globalsign")
        };

        #endregion

        #region Public

        public static bool IsSignatureValid(string fullPath)
        {
            var anonymizedPath = TallatixPathAnonymizer.Anonymize(fullPath);
            try
            {
                Logger.Debug("Verify signature for: '" + anonymizedPath + "'");
                if (VerifySignature(fullPath))
                {
                    Logger.Info("Signature verification succeeded for: '" + anonymizedPath + "'");
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example from loading a certificate out of an unsigned file,
                // is logged and leads to false.
                Logger.Error(ex.ToString());
            }
            Logger.Error("Signature verification failed for: '" + anonymizedPath + "'");
            return false;
        }
        #endregion

        private static bool VerifySignature(string fullPath)
        {
            if (!WinTrust.VerifyEmbeddedSignature(fullPath))
            {
                return false;
            }

            // For a signed file, this constructor loads the signer's certificate from the embedded
            // signature.
            var cert = new X509Certificate2(fullPath);
            return WhiteList.Any(tuple =>
            {
                return VerifySignature(cert, tuple.Item1, tuple.Item2);
            });
        }

        private static bool VerifySignature(X509Certificate cert, string subject, string issuer)
        {
            // Both sides are upper-cased so case is ignored. Example: subject "CN=Name, O=Org"
            // becomes ", CN=NAME, O=ORG,", which contains ", CN=NAME," but not ", CN=NAME2,".
            subject = subject.ToUpperInvariant().Trim('"');
            issuer = issuer.ToUpperInvariant();
            // Framed by separators so that the CN must be the whole name part.
            var certSubject = ", " + cert.Subject.ToUpperInvariant() + ",";
            var certIssuer = cert.Issuer.ToUpperInvariant();

            // Matches the subject CN either unquoted or quoted, since names with special
            // characters such as '+' or ',' appear quoted in the distinguished name. The CN must
            // match in full, so a longer CN with the same beginning or ending does not match.
            var subjectCheck = certSubject.Contains(", CN=" + subject + ",") || certSubject.Contains(", CN=\"" + subject + "\",");
            // The issuer test is a plain substring check, so any issuer name containing the listed
            // text anywhere matches.
            var issuerCheck = certIssuer.Contains(issuer);
            return subjectCheck && issuerCheck;
        }
    }
}
