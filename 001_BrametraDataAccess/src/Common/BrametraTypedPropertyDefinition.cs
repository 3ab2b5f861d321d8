using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Internal representation of a property that has a .Net Type.
    /// </summary>
    internal abstract class BrametraTypedPropertyDefinition : BrametraPropertyDefinition
    {
        /// <summary>
        /// Holds real nullability for typed definitions, in place of the base property's constant
        /// true.
        /// </summary>
        private bool isNullable_;

        /// <summary>
        /// Gets a value indicating if this property is Nullable.
        /// </summary>
        internal override bool IsNullable
        {
            get
            {
                return this.isNullable_;
            }
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        internal BrametraTypedPropertyDefinition(string name)
            : base(name)
        {
            // Non-nullable by default, so Type reports the plain value type.
            this.isNullable_ = false;
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="isNullable">If the property is nullable</param>
        internal BrametraTypedPropertyDefinition(string name, bool isNullable)
            : base(name)
        {
            // When true, Type reports the Nullable form of the value type.
            this.isNullable_ = isNullable;
        }
    }
}
