using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The OAuth2 token was refused or could not be obtained.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraOAuth2AuthenticationException : BrametraAuthenticationException
    {
        public BrametraOAuth2AuthenticationException(string message)
            : base(message)
        {
        }
    }
}
