using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The mailbox cannot be opened.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraMailboxAccessDeniedException : BrametraException
    {
        public BrametraMailboxAccessDeniedException(string message)
            : base(message)
        {
        }
    }
}
