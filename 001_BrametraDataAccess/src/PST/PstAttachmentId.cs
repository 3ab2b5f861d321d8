namespace Brametra.DataAccess.PST
{
	using Brametra.DataAccess.Common;

	/// <summary>
	/// Identifies an attachment of an item on Pst by its node id, which is fixed at construction.
	/// </summary>
	internal class PstAttachmentId : BrametraAttachmentId
	{
		// node id of the attachment.
		private uint nid_;

		public uint Nid
		{
			get { return nid_; }
		}

		internal PstAttachmentId(uint nid)
		{
			nid_ = nid;
		}
	}

}
