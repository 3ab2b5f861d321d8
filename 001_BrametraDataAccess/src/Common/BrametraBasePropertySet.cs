namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The base property set a property set is built on. The values are passed as they are to the
    /// native PST and EDB libraries.
    /// </summary>
    public enum BrametraBasePropertySet
    {
        /// <summary>
        /// Only the Id property.
        /// </summary>
        IdOnly = 0,

        /// <summary>
        /// All the first class properties of the schema.
        /// </summary>
        FirstClassProperties = 1
    }
}
