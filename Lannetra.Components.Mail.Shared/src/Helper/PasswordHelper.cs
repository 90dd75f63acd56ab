/*
 * Turns a string into another string and back by XOR-ing each UTF-16 code unit with the KEY
 * character at the same position, wrapping around the key. XOR undoes itself, so both methods run
 * the same loop and DecryptPassword(EncryptPassword(s)) returns s.
 */
using System;

namespace Lannetra.Components.Mail.Shared.Helper
{
    public static class PasswordHelper
    {
        const string KEY = "REPLACE_WITH_SECRET_KEY";
        public static string EncryptPassword(string plainPassword)
        {
            string ret = "";
            for (int i = 0; i < plainPassword.Length; i++)
            {
                int val = Convert.ToInt32(plainPassword[i]);
                // The key repeats by index: with a 5-character key, position 7 would use key
                // character 7 % 5 = 2.
                val = val ^ Convert.ToInt32(KEY[i % KEY.Length]);
                ret += Char.ConvertFromUtf32(val);
            }
            return ret;
        }

        public static string DecryptPassword(string chiffre)
        {
            string ret = "";
            // Null or empty input gives an empty string here, while EncryptPassword reads Length
            // directly.
            if (String.IsNullOrEmpty(chiffre))
                return ret;
            for (int i = 0; i < chiffre.Length; i++)
            {
                int val = Convert.ToInt32(chiffre[i]);
                val = val ^ Convert.ToInt32(KEY[i % KEY.Length]);
                ret += Char.ConvertFromUtf32(val);
            }
            return ret;
        }
    }
}
