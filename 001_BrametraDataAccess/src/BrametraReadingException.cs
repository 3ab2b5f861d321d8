using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Exception type for read errors, with the same constructors and message fallback as its base.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraReadingException : BrametraException
    {
        public BrametraReadingException()
            : base()
        {
        }

        public BrametraReadingException(string message)
            : base(message)
        {
        }


        public BrametraReadingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
