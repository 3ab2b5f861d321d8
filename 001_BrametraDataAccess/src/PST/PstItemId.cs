namespace Brametra.DataAccess.PST
{
	using System.Text;

	using Brametra.DataAccess.Common;
	
	/// <summary>
	/// Identifies an item of a folder on Pst.
	/// </summary>
	internal class PstItemId : BrametraItemId
	{
		// node id of the item.
		private uint nid_;

		public uint Nid
		{
			get { return nid_; }
		}

		/// <summary>
		/// The nid is fixed at construction; PstItem.SetId swaps the whole id object instead of
		/// changing it.
		/// </summary>
		internal PstItemId(uint nid)
		{
			nid_ = nid;
		}

		public override string ToString()
		{
				// Example: nid 42 gives "NID: 42".
				var res = new StringBuilder();
				res.Append("NID: ");
				res.Append(nid_);
				return res.ToString();
		}
	}

}
