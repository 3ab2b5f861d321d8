namespace Brametra.DataAccess.Common
{
	/// <summary>
	/// This is an id made from a well-known folder name. Derived types may leave the name null.
	/// </summary>
	public class BrametraFolderId : BrametraServiceObject
	{
        protected BrametraWellKnownFolderName? wellknownFolderName_;
        /// <summary>
		/// Gets the well known folder name.
		/// </summary>
		/// <value>WellKnownFolderName.</value>
		public virtual BrametraWellKnownFolderName? WellknownFolderName
		{
			get { return this.wellknownFolderName_; }
            // Only code inside this assembly can change the name after construction.
            internal set { this.wellknownFolderName_ = value; }
        }

        protected BrametraFolderId(BrametraDataService dataService)
            : base(dataService)
		{}

        public BrametraFolderId(BrametraDataService dataService, BrametraWellKnownFolderName wellknownFolderName)
            : base(dataService)
		{
			wellknownFolderName_ = wellknownFolderName;
		}
    }
}
