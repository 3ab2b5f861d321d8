using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The user stopped the operation.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraStopException : BrametraException
    {
        public BrametraStopException()
            : base()
        {
        }
    }
}
