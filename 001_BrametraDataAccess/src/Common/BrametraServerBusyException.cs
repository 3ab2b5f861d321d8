using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The server is throttling the requests; counted by the throttle controller as a connection issue.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraServerBusyException : BrametraConnectionException
    {
        public BrametraServerBusyException()
            : base()
        {
        }

        public BrametraServerBusyException(string message)
            : base(message)
        {
        }

        public BrametraServerBusyException(Exception innerException)
            : base(innerException)
        {
        }
    }
}
