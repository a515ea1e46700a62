/*
 * Builds and checks authorization codes made of five groups of five characters joined by hyphens.
 * CreateUserAuthorizationCode draws two random letter groups from a new GUID. It hashes them with
 * the key, email, password and version to get the middle group. It then derives the second and
 * fourth groups from SHA-1 digests of the middle group paired with the outer groups.
 * ValidateAuthorizationCode needs only the code: it recomputes the second and fourth groups from
 * groups one, three and five, so the separators and character sampling must stay identical in both
 * methods.
 */
using System;
using System.Text.RegularExpressions;

namespace TaldaRio.Dalladex.Web
{
    public class Security : ISecurity
    {
        public Security()
        {
        }

        /// <summary>
        /// Create an Dalladex Designer User Authorization Code.
        /// </summary>
        /// <param name="applicationKey">Designer Application Key</param>
        /// <param name="email">The user email address or account name for Integration Services</param>
        /// <param name="password">The password</param>
        /// <param name="version">Designer version string.  Example : "2020.1" or "2020.1.2"</param>
        /// <param name="attributes">Unused</param>
        /// <returns>Designer User Authorization Code</returns>
        public string CreateUserAuthorizationCode(string applicationKey, string email, string password, string version, System.Collections.Generic.Dictionary<string, string> attributes)
        {
            // Any missing input gives back the fixed all-zero code instead of throwing.
            if(
                string.IsNullOrEmpty(applicationKey) ||
                string.IsNullOrEmpty(email) ||
                string.IsNullOrEmpty(password) ||
                string.IsNullOrEmpty(version)
                )
            {
                //return invalid auth code
                return string.Format("{0}-{1}-{2}-{3}-{4}", "00000", "00000", "00000", "00000", "00000");
            }

            Guid value = Guid.NewGuid();
            byte[] bGuid = value.ToByteArray();
            byte[] bFirstChars = new byte[5];
            byte[] bLastChars = new byte[5];

            // Five bytes from each end of the 16-byte GUID seed the first and last groups, so the
            // two ranges never overlap.
            Array.Copy(bGuid, 0, bFirstChars, 0, 5);
            Array.Copy(bGuid, bGuid.Length - 5, bLastChars, 0, 5);

            for (int i = 0; i < 5; ++i)
            {
                // Maps each byte to an uppercase letter: for byte 200, 200 % 26 = 18 and 18 + 65 =
                // 83, which is 'S'.
                bFirstChars[i] = (byte)((bFirstChars[i] % 26) + 65);
            }
            // Starts at Length - 5, which is 0 for this five-byte array, so all five bytes are
            // mapped.
            for (int i = bLastChars.Length - 5; i < bLastChars.Length; ++i)
            {
                bLastChars[i] = (byte)((bLastChars[i] % 26) + 65);
            }

            string firstChars = this.Transcode(bFirstChars);
            string lastChars = this.Transcode(bLastChars);

            // The credentials reach the code only through this digest, and the string is
            // uppercased before hashing, so the case of the inputs does not change the result.
            string token1 = firstChars + "_" + applicationKey + "_" + email + "_" + password + "_" + version + lastChars;
            // The first five characters of this uppercase hex digest become the third group, so
            // that group holds only 0-9 and A-F.
            string hashToken = this.GetHash(token1.ToUpper()).ToUpper();

            // figure out the second token
            string token2Base = hashToken.Substring(0, 5);
            // The "/\\" and "|~|" separators and the operand order must match
            // ValidateAuthorizationCode exactly, or freshly made codes stop validating.
            string token2 = this.GetHash(token2Base + "/\\" + firstChars).ToUpper();
            string correction = this.GetHash(lastChars + "|~|" + token2Base).ToUpper();
            int j = 0;
            string rs = string.Empty;
            // The loop body sits entirely in the for header and picks characters 0, 7, 14, 21 and
            // 28 of the 40-character digest.
            for (; j < token2.Length && rs.Length < 5; rs += token2.Substring(j, 1), j += 7);
            string ds = string.Empty;
            j = 1;
            // Picks characters 1, 7, 13, 19 and 25 of the second digest to form the fourth group.
            for (; j < correction.Length && ds.Length < 5; ds += correction.Substring(j, 1), j += 6);

            return string.Format("{0}-{1}-{2}-{3}-{4}", firstChars, rs, token2Base, ds, lastChars);
        }

        public string CreateUserAuthorizationCode(string applicationKey, string email, string password, string version)
        {
            // additional attributes are optional, pass in null
            return this.CreateUserAuthorizationCode(applicationKey, email, password, version, null);
        }

        /// <summary>
        /// Validates an Dalladex Designer user authorization code.
        /// </summary>
        /// <returns>True if valid, otherwise false.</returns>
        public bool ValidateAuthorizationCode(string authorizationCode)
        {
            if (string.IsNullOrEmpty(authorizationCode))
            {
                return false;
            }
            else if (authorizationCode.Length != 29)
            {
                // 29 is five groups of five plus four hyphens.
                return false;
            }
            else if (!System.Text.RegularExpressions.Regex.Match(authorizationCode, "^[A-Z0-9]{5}-[A-Z0-9]{5}-[A-Z0-9]{5}-[A-Z0-9]{5}-[A-Z0-9]{5}$").Success)
            {
                // Only uppercase letters and digits pass, so lowercase input is rejected here and
                // not normalized.
                return false;
            }
            else
            {
                // Offsets 0, 6, 12, 18 and 24 skip the hyphens; token, token4 and token8 are the
                // seed groups, and token2 and token6 are the check groups.
                string token = authorizationCode.Substring(0, 5);
                string token2 = authorizationCode.Substring(6, 5);
                string token4 = authorizationCode.Substring(12, 5);
                string token6 = authorizationCode.Substring(18, 5);
                string token8 = authorizationCode.Substring(24, 5);

                // Recomputes both digests as creation does, with the third group standing in for
                // token2Base.
                string hash = GetHash(token4 + "/\\" + token ).ToUpper();
                string hash1 = GetHash(token8 + "|~|" + token4 ).ToUpper();

                int j = 0;

                string hashChars = string.Empty;

                // The same sampling as in creation: indices 0, 7, 14, 21, 28 here, and 1, 7, 13,
                // 19, 25 for the second check.
                for (; j < hash.Length && hashChars.Length < 5; hashChars += hash.Substring(j, 1), j += 7) ;

                string hashChars1 = string.Empty;
                j = 1;
                for (; j < hash1.Length && hashChars1.Length < 5; hashChars1 += hash1.Substring(j, 1), j += 6) ;

                // Case-sensitive comparison; both check groups must match for the code to pass.
                if (string.Compare(hashChars, token2, false) == 0 && string.Compare(hashChars1, token6, false) == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Turns each byte into the char with the same code; callers pass bytes already mapped to
        /// 'A' through 'Z'.
        /// </summary>
        private string Transcode(byte[] bytes)
        {
            string buffer = string.Empty;
            foreach (byte b in bytes)
            {
                buffer += Convert.ToChar(b);
            }
            return buffer;
        }

        /// <summary>
        /// Returns the SHA-1 digest of the ASCII bytes of s as 40 lowercase hex characters; callers
        /// uppercase it to match the code's format.
        /// </summary>
        private string GetHash(string s)
        {
            System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create();
            byte[] hash = sha.ComputeHash(System.Text.Encoding.ASCII.GetBytes(s));
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
        }
    }
}
