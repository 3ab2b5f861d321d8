using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The PST file is damaged; the copier has it rebuilt.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraInvalidPSTException : BrametraWin32Exception
    {
        public BrametraInvalidPSTException(uint result)
            : base(result)
        {
        }
    }
}
