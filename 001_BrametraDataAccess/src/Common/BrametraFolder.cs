namespace Brametra.DataAccess.Common
{
	public abstract class BrametraFolder : BrametraServiceObject
	{
        public abstract BrametraFolderId Id { get; }

        public abstract bool HasSubfolders { get; }

        public abstract string DisplayName { set; get; }

        public abstract string FolderClass { get; set; }

        public abstract int TotalCount { get; }

        public abstract int UnreadCount { get; }


        /// <summary>
        /// Gets the well known folder name.
        /// </summary>
        /// <value>WellKnownFolderName.</value>
        public abstract BrametraWellKnownFolderName? WellKnownFolderName { get; }


        /// <summary>
        /// Gets an indexer to EWS properties.
        /// </summary>
        public abstract object this[BrametraPropertyDefinition propertyDefinition]
        {
            get;
        }

        public abstract void Delete(BrametraDeleteMode deleteMode);

        public abstract void Empty(BrametraDeleteMode deleteMode, bool deleteSubFolders);

        public abstract BrametraFolder Copy(BrametraFolderId destinationFolderId);

        public abstract BrametraFolder Move(BrametraFolderId destinationFolderId);

        public BrametraFindItemsResults<BrametraItem> FindItems(BrametraItemView view)
        {
            // The search is delegated to the data service, scoped to this folder's Id.
            return DataService.FindItems(Id, view);
        }

		public BrametraFolder Copy(BrametraWellKnownFolderName destinationFolderName)
		{
			// The well-known name is resolved to an id through this folder's data service, and
			// then the abstract Copy is used.
			return Copy(DataService.NewBrametraFolderId(destinationFolderName));
		}

		public BrametraFolder Move(BrametraWellKnownFolderName destinationFolderName)
		{
			return Move(DataService.NewBrametraFolderId(destinationFolderName));
		}

        protected BrametraFolder(BrametraDataService service)
            : base(service)
        { }
    }
}
