using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A request got no answer in time.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraTimeoutException : BrametraException
    {
        public BrametraTimeoutException()
            : base()
        {
        }
    }
}
