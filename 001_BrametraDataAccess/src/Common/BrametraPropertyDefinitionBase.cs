using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Base definition of any property set.
    /// </summary>
    public abstract class BrametraPropertyDefinitionBase
    {
        public abstract Type Type { get; }

        /// <summary>
        /// Internal, so only this assembly, and assemblies granted its internals, can derive from
        /// it.
        /// </summary>
        internal BrametraPropertyDefinitionBase()
        {
        }
    }
}
