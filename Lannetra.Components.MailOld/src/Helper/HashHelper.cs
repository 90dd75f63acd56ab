using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Lannetra.Components.MailOld.Helper
{
    /// <summary>
    /// Provide hash values for password and more
    /// </summary>
    public static class HashHelper
    {
        private const string Salt = "<salt>";

        private static IEnumerable<byte> GetHash(string inputString)
        {
            // SHA-256 always gives 32 bytes, so the string is 64 uppercase hex characters.
            using (HashAlgorithm algorithm = SHA256.Create())
            {
                return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
            }
        }

        /// <summary>
        /// Transforms the password to a hash value.
        /// </summary>
        /// <param name="inputString">Password as plain text</param>
        /// <returns>A hash string instead of the plain text.</returns>
        public static string GetHashString(string inputString)
        {
            StringBuilder sb = new StringBuilder();
            // The salt is appended and is the same for every input, so equal passwords give equal
            // hashes.
            foreach (byte b in GetHash(inputString + Salt))
            {
                sb.Append(b.ToString("X2"));
            }

            return sb.ToString();
        }
    }
}
