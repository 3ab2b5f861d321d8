using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A value given by the user has a wrong format; the message says which format is expected.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraFormatException : BrametraException
    {
        public BrametraFormatException(string message, FormatException innerException)
            : base(message, innerException)
        {
        }
    }
}
