using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Login failed or the account is not the expected one.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraAuthenticationException : BrametraException
    {
        public BrametraAuthenticationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Passes the error code on to BrametraException along with the message.
        /// </summary>
        public BrametraAuthenticationException(string message, BrametraError errorCode)
            : base(message, errorCode)
        {
        }

        /// <summary>
        /// Protected, so only derived exceptions can wrap an inner exception.
        /// </summary>
        protected BrametraAuthenticationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
