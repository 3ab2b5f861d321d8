using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Connection to a server failed; callers reconnect and retry.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraConnectionException : BrametraException
    {
        public BrametraConnectionException()
            : base()
        {
        }

        public BrametraConnectionException(string message)
            : base(message)
        {
        }

        public BrametraConnectionException(Exception innerException)
            : base("", innerException)
        {
        }

        public BrametraConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
