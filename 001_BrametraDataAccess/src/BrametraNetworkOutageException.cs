using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    [Obfuscation(Exclude = true)]
    public class BrametraNetworkOutageException : BrametraException
    {
        public BrametraNetworkOutageException()
            : base()
        {
        }

        public BrametraNetworkOutageException(string message)
            : base(message)
        {
        }

        public BrametraNetworkOutageException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public BrametraNetworkOutageException(Exception innerException)
            : base("", innerException)
        {
        }

        /// <summary>
        /// Falls back to a fixed text when no message was given, as in the innerException-only
        /// constructor, which passes "".
        /// </summary>
        public override string Message
        {
            get
            {
                var message = base.Message;
                return string.IsNullOrEmpty(message) ? "All connection attempts were unsuccessful." : message;
            }
        }
    }
}
