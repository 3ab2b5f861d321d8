using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Outlook.com refused the login; two-step verification may be on.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraHotmailInsecureLoginException : BrametraException
    {
        public BrametraHotmailInsecureLoginException(string message)
            : base(message)
        {
        }
    }
}
