using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Yahoo refused the login; an app password may be needed.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraYahooInsecureLoginException : BrametraException
    {
        public BrametraYahooInsecureLoginException(string message)
            : base(message)
        {
        }
    }
}
