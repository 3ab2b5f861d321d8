#region Namespace


#endregion

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents the schema of an Folder.
    /// </summary>
    public class BrametraFolderSchema : BrametraServiceObjectSchema
    {
        #region Properties

        /// <summary>
        /// Represents the FolderClass property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition FolderClass = new BrametraStringPropertyDefinition("FolderClass");

        /// <summary>
        /// Represents the HasSubfolders property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition HasSubfolders = new BrametraBoolPropertyDefinition("HasSubfolders");

        /// <summary>
        /// Represents the DisplayName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition DisplayName = new BrametraStringPropertyDefinition("DisplayName");

        /// <summary>
        /// Represents the UnreadCount property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition UnreadCount = new BrametraIntPropertyDefinition("UnreadCount");

        /// <summary>
        /// Represents the TotalCount property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition TotalCount = new BrametraIntPropertyDefinition("TotalCount");

        /// <summary>
        /// Represents the WellKnownFolderName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition WellKnownFolderName =
            new BrametraGenericPropertyDefinition<BrametraWellKnownFolderName>("WellKnownFolderName", true);

        #endregion

        /// <summary>
        /// Represents an instance of the schema, and is used to optimize performance of 
        /// Item.Bind() when used with the property set 
        /// FirstClassProperties.
        /// </summary>
        public static readonly BrametraFolderSchema Instance = new BrametraFolderSchema();

        /// <summary>
        /// Registers the properties.
        /// </summary>
        internal override void RegisterProperties()
        {
            // Calling the base first registers the BrametraServiceObjectSchema properties ahead of
            // the folder's own ones.
            base.RegisterProperties();

            this.RegisterProperty(FolderClass);
            // This DisplayName is the folder schema's own plain-string definition. It is a
            // different object from BrametraContactSchema.DisplayName, which is a wrapped string.
            this.RegisterProperty(DisplayName);
            // TotalCount and UnreadCount are int definitions without a nullable flag.
            this.RegisterProperty(TotalCount);
            this.RegisterProperty(HasSubfolders);
            this.RegisterProperty(UnreadCount);
            // The second constructor argument is true, the same position the item schema marks as
            // isNullable.
            this.RegisterProperty(WellKnownFolderName);
        }
    }
}
