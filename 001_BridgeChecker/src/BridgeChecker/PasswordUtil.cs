using System;
using System.Text;
using System.Security.Cryptography;

namespace BridgeChecker
{
    /// <summary>
    /// PasswordUtil Class to generate the SHA-1 Hash Code for the given string.
    /// </summary>
    public class PasswordUtil
    {
        /// <summary>
        /// This Method Hashes the given string.
        /// </summary>
        /// <param name="str">Input string which has to hashed.</param>
        /// <returns>Returns the SHA-1 Hash code in String format.</returns>
        public String hashCode(String str)
        {
            // ASCII encoding turns each non-ASCII character into '?', so inputs differing only
            // there hash alike. A null input throws.
            var bytes = new ASCIIEncoding().GetBytes(str);
            var sha1 = new SHA1CryptoServiceProvider();
            // The 20-byte digest becomes 40 uppercase hex characters with no separators.
            return BitConverter.ToString(sha1.ComputeHash(bytes)).Replace("-", "");
        }
    }
}
