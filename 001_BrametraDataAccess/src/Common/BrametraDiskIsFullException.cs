using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Not enough free space is left on the destination disk.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraDiskIsFullException : BrametraException
    {
        public BrametraDiskIsFullException()
            : base()
        {
        }

        public BrametraDiskIsFullException(string message)
            : base(message)
        {
        }
    }
}
