namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Internal representation of an Int property.
    /// </summary>
    internal class BrametraIntPropertyDefinition : BrametraGenericPropertyDefinition<int>
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        internal BrametraIntPropertyDefinition(string name)
            : base(name)
        {
        }
        /// <summary>
        /// With isNullable set, Type reports int?. Text such as "4.2" still throws FormatException.
        /// </summary>
        internal BrametraIntPropertyDefinition(string name, bool isNullable)
            : base(name, isNullable)
        {
        }
    }
}
