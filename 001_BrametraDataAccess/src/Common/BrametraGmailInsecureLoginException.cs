using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Gmail asks for a login through the browser.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraGmailInsecureLoginException : BrametraException
    {
        public BrametraGmailInsecureLoginException(string message)
            : base(message)
        {
        }
    }
}
