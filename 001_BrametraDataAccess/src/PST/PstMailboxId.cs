namespace Brametra.DataAccess.PST
{
	using Brametra.DataAccess.Common;

	/// <summary>
	/// Identifies a mailbox in PST 
	/// </summary>
	internal class PstMailboxId : BrametraMailboxId
	{
		/// <summary>
		/// Holds no data; every PST mailbox yields an equivalent id.
		/// </summary>
		public PstMailboxId()
		{
		}
	}

}
