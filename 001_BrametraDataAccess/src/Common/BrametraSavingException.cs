using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Exception type for save errors, the counterpart of BrametraReadingException.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraSavingException : BrametraException
    {
        public BrametraSavingException(string message)
            : base(message)
        {
        }
    }
}
