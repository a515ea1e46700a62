/*
 * Declares creating a user authorization code from credentials and a version, and validating such
 * a code.
 */
using System;

namespace TaldaRio.Dalladex.Web
{
    public interface ISecurity
    {
        String CreateUserAuthorizationCode(string applicationKey, String email, String password, String version);

        Boolean ValidateAuthorizationCode(String authorizationCode);
    }
}
