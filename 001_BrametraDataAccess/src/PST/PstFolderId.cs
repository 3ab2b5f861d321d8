namespace Brametra.DataAccess.PST
{
	using Brametra.DataAccess.Common;

	/// <summary>
	/// Identifies a folder of a Pst file.
	/// </summary>
	internal class PstFolderId : BrametraFolderId
	{
		private uint nid_;

		public uint Nid
		{
			// For well-known folders the enum value itself serves as the nid, so nid_ is ignored
			// once a well-known name is set.
			get { return WellknownFolderName.HasValue ? (uint) WellknownFolderName.Value : nid_; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dataService">Data Service that generated this Id</param>
		/// <param name="nid">nid of the folder</param>
		public PstFolderId(BrametraDataService dataService, uint nid)
			: base(dataService)
		{
			// Only this constructor fills nid_; the well-known-name constructor leaves it at zero.
			nid_ = nid;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dataService">Data Service that generated this Id</param>
		/// <param name="folderName">wellknown folder name.</param>
		public PstFolderId(BrametraDataService dataService, BrametraWellKnownFolderName folderName)
			: base(dataService, folderName)
		{
		}

		/// <summary>
		/// equals
		/// </summary>
		/// <param name="a">first</param>
		/// <param name="b">yes! ,second</param>
		/// <returns>true if equal</returns>
		public static bool operator ==(PstFolderId a, PstFolderId b)
		{
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(a, b))
				return true;

			// If one is null, but not both, return false.
			if (((object) a == null) || ((object) b == null))
				return false;

			// comparision
			return
				a.Nid == b.Nid;
		}

		/// <summary>
		/// unequals
		/// </summary>
		/// <param name="a">first</param>
		/// <param name="b">yes! ,second</param>
		/// <returns>true if NOT(=) equal</returns>
		public static bool operator !=(PstFolderId a, PstFolderId b)
		{
			// Equality compares Nid only, so a well-known id and a raw id with the same numeric
			// value count as equal.
			return !(a == b);
		}
	}

}
