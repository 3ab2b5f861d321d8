using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The mailbox was throttled more often than allowed.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraAttemptLimitReachedForMailbox : BrametraException
    {
        public BrametraAttemptLimitReachedForMailbox()
            : base()
        {
        }
    }
}
