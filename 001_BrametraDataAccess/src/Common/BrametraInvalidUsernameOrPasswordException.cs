using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The server refused the username or the password.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraInvalidUsernameOrPasswordException : BrametraAuthenticationException
    {
        /// <summary>
        /// This derives from BrametraAuthenticationException, so handlers for that base also catch
        /// it.
        /// </summary>
        public BrametraInvalidUsernameOrPasswordException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The underlying failure is kept as the inner exception.
        /// </summary>
        public BrametraInvalidUsernameOrPasswordException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
