using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// An item is larger than the server accepts.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraMessageSizeExceededException : BrametraException
    {
        public BrametraMessageSizeExceededException(string message)
            : base(message)
        {
        }
    }
}
