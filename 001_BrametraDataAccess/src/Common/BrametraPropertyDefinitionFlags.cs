using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Read/write flags of a property definition.
    /// </summary>
    [Flags]
    internal enum BrametraPropertyDefinitionFlags
    {
        /// <summary>
        /// No specific behavior.
        /// </summary>
        None = 0
    }
}
