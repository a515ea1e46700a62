/*
 * Checks the authorization codes made by Security. A created code must match the five-group
 * pattern and validate, while an altered character, lower case, an extra character, empty input
 * and null input are all refused. Creation with any one detail missing is expected to give the
 * zero-filled code, which is refused too. A last test compares the managed SECURITY_ATTRIBUTES
 * layout with the native one for the current pointer size.
 */
using System;
using System.Runtime.InteropServices;
using TaldaRio.Dalladex.Web;
using TaldaRio.NamedPipes;
using Xunit;

namespace Tests
{
    public class SecurityTests
    {
        [Fact]
        public void CreatedCodeValidatesAndAChangedOneIsRefused()
        {
            ISecurity security = new Security();
            string strCode = security.CreateUserAuthorizationCode("app", "user@example.org", "secret", "2020.1");

            // Five groups of five, separated by dashes: letters only in the outer groups, hex
            // digits in the middle one.
            Assert.Matches("^[A-Z]{5}-[A-Z0-9]{5}-[0-9A-F]{5}-[A-Z0-9]{5}-[A-Z]{5}$", strCode);
            Assert.True(security.ValidateAuthorizationCode(strCode));

            // Every group is tied to the others: changing any one character breaks the code.
            for (int i = 0; i < strCode.Length; i++)
            {
                if (strCode[i] == '-')
                    continue;
                char[] arrChanged = strCode.ToCharArray();
                // Each non-dash position gets a different character, A or B when it already was A,
                // so all 25 positions are tried one at a time.
                arrChanged[i] = arrChanged[i] == 'A' ? 'B' : 'A';
                Assert.False(security.ValidateAuthorizationCode(new string(arrChanged)), "changed at " + i);
            }
            Assert.False(security.ValidateAuthorizationCode(strCode.ToLower()));
            Assert.False(security.ValidateAuthorizationCode(strCode + "A"));
            Assert.False(security.ValidateAuthorizationCode(""));
            Assert.False(security.ValidateAuthorizationCode(null));
        }

        [Fact]
        public void MissingDetailsGiveACodeThatIsRefused()
        {
            Security security = new Security();
            foreach (string strCode in new[] {
                security.CreateUserAuthorizationCode("", "user", "secret", "2020.1"),
                security.CreateUserAuthorizationCode("app", null, "secret", "2020.1"),
                security.CreateUserAuthorizationCode("app", "user", "", "2020.1"),
                security.CreateUserAuthorizationCode("app", "user", "secret", null) })
            {
                Assert.Equal("00000-00000-00000-00000-00000", strCode);
                Assert.False(security.ValidateAuthorizationCode(strCode));
            }
        }

        [Fact]
        public void PipeSecurityAttributesHaveTheNativeLayout()
        {
            // DWORD nLength, LPVOID lpSecurityDescriptor, BOOL bInheritHandle, naturally aligned.
            Assert.Equal(IntPtr.Size, (int)Marshal.OffsetOf(typeof(SECURITY_ATTRIBUTES), "lpSecurityDescriptor"));
            // DWORD and BOOL take 4 bytes each; with 8-byte pointers nLength is padded to 8,
            // giving 24 bytes, and with 4-byte pointers the total is 12. Both sizes equal 3 *
            // IntPtr.Size.
            Assert.Equal(3 * IntPtr.Size, Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES)));
        }
    }
}
