using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The number of items allowed per folder and run was reached.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraItemLimitReachedForFolder : BrametraException
    {
        public BrametraItemLimitReachedForFolder()
            : base()
        {
        }
    }
}
