namespace Brametra.DataAccess.PST
{
	using Brametra.DataAccess.Common;

	/// <summary>
	/// Folder
	/// </summary>
	internal class PstFolder : BrametraFolder
	{
		/// <summary>
		/// Folder whose values all sit in propertyBag_; the getters without a Contains check throw
		/// or cast-fail when the property is missing.
		/// </summary>
		private PstFolderId folderId_;
		private BrametraPropertyBag propertyBag_ = new BrametraPropertyBag();

		/// <summary>
		/// Id
		/// </summary>
		public override BrametraFolderId Id
		{
			get { return folderId_; }
		}

		/// <summary>
		/// HasSubfolders
		/// </summary>
		public override bool HasSubfolders
		{
			// Unboxing throws if HasSubfolders was never set, so the loader must fill it before
			// this is read.
			get { return (bool) propertyBag_[BrametraFolderSchema.HasSubfolders]; }
		}

		/// <summary>
		/// DisplayName
		/// </summary>
		public override string DisplayName
		{
			get { return (string) propertyBag_[BrametraFolderSchema.DisplayName]; }
			set { propertyBag_[BrametraFolderSchema.DisplayName] = value; }
		}

		/// <summary>
		/// FolderClass
		/// </summary>
		public override string FolderClass
		{
			get
			{
				// Missing folder class reads as an empty string, never null.
				return propertyBag_.Contains(BrametraFolderSchema.FolderClass)
					? (string) propertyBag_[BrametraFolderSchema.FolderClass]
					: "";
			}
			set { propertyBag_[BrametraFolderSchema.FolderClass] = value; }
		}

		/// <summary>
		/// TotalCount
		/// </summary>
		public override int TotalCount
		{
			// Direct unboxing: TotalCount must be stored as an int, or the cast fails.
			get { return (int) propertyBag_[BrametraFolderSchema.TotalCount]; }
		}

		/// <summary>
		/// UnReadCount
		/// </summary>
		public override int UnreadCount
		{
			get { return (int) propertyBag_[BrametraFolderSchema.UnreadCount]; }
		}

		/// <summary>
		/// Wellknown foldername
		/// </summary>
		public override BrametraWellKnownFolderName? WellKnownFolderName
		{
			get
			{
				// A name stored in the bag wins over anything derived from the id.
				if (propertyBag_.Contains(BrametraFolderSchema.WellKnownFolderName))
				{
					return (BrametraWellKnownFolderName?) propertyBag_[BrametraFolderSchema.WellKnownFolderName];
				}
				// Ids built from a raw nid carry no well-known name, so the data service is asked
				// to map the nid back to one.
				return folderId_.WellknownFolderName == null
					? ((PstDataService) DataService).GetWellknownNameForId(folderId_)
					: folderId_.WellknownFolderName;
			}
		}


		/// <summary>
		/// Property of a user
		/// </summary>
		public override object this[BrametraPropertyDefinition propertyDefinition]
		{
			get { return propertyBag_[propertyDefinition]; }
		}

		/// <summary>
		/// Set a property.
		/// </summary>
		/// <param name="propertyDefinition">Definition.</param>
		/// <param name="value">Value.</param>
		internal void SetProperty(BrametraPropertyDefinition propertyDefinition, object value)
		{
			propertyBag_[propertyDefinition] = value;
		}

		internal void SetPropertyBag(BrametraPropertyBag pb)
		{
			// Replaces the bag wholesale; values set earlier through SetProperty are dropped, not
			// merged.
			propertyBag_ = pb;
		}

		/// <summary>
		/// Does this folder contain a property
		/// </summary>
		/// <param name="propertyDefinition"></param>
		/// <returns></returns>
		internal bool Contains(BrametraPropertyDefinition propertyDefinition)
		{
			return propertyBag_.Contains(propertyDefinition);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dataService"></param>
		/// <param name="folderId"></param>
		public PstFolder(BrametraDataService dataService, PstFolderId folderId)
			: base(dataService)
		{
			folderId_ = folderId;
		}

		/// <summary>
		/// Delete this folder.
		/// </summary>
		/// <param name="deleteMode"></param>
		public override void Delete(BrametraDeleteMode deleteMode)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Empty this folder.
		/// </summary>
		/// <param name="deleteMode"></param>
		/// <param name="deleteSubFolders"></param>
		public override void Empty(BrametraDeleteMode deleteMode, bool deleteSubFolders)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Copy this folder somewhere new
		/// </summary>
		/// <param name="destinationFolderId"></param>
		/// <returns></returns>
		public override BrametraFolder Copy(BrametraFolderId destinationFolderId)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Move something.
		/// </summary>
		/// <param name="destinationFolderId"></param>
		/// <returns></returns>
		public override BrametraFolder Move(BrametraFolderId destinationFolderId)
		{
			throw new System.NotImplementedException();
		}
	}

}
