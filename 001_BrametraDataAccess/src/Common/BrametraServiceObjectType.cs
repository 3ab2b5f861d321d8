namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The kind of service object a view returns.
    /// </summary>
    internal enum BrametraServiceObjectType
    {
        /// <summary>
        /// The object is a folder.
        /// </summary>
        Folder,

        /// <summary>
        /// The object is an item.
        /// </summary>
        Item
    }
}
