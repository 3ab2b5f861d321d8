using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A folder cannot be processed for now; the copier skips it and reconnects.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraProcessingFolderException : BrametraConnectionException
    {
        public BrametraProcessingFolderException(Exception innerException)
            : base(innerException)
        {
        }
    }
}
