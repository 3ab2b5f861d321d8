namespace Brametra.DataAccess.Common
{
	/// <summary>
	/// This is a paged view over folders. Its Traversal is left at the enum default unless it is
	/// set.
	/// </summary>
	public sealed class BrametraFolderView : BrametraPagedView
	{
        private BrametraFolderTraversal traversal;

        public BrametraFolderTraversal Traversal
        {
            get { return this.traversal; }
            set { this.traversal = value; }
        }

		/// <summary>
		/// This tells the paging base class that the view lists folders.
		/// </summary>
		internal override BrametraServiceObjectType GetServiceObjectType()
		{
			return BrametraServiceObjectType.Folder;
		}

		public BrametraFolderView(int pageSize)
			: base(pageSize)
		{}


		public BrametraFolderView(int pageSize, int offset)
			: base(pageSize, offset)
		{}

		public BrametraFolderView(int pageSize, int offset, BrametraOffsetBasePoint offsetBasePoint)
			: base(pageSize, offset, offsetBasePoint)
		{}
	}
}
