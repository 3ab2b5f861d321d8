using Brametra.DataAccess.Common;
using System.Text;

namespace Brametra.DataAccess.IMAP
{
	/// <summary>
	/// Identifies a message by the folder's UIDVALIDITY and the message UID; together they stay
	/// unique only while the server keeps that UIDVALIDITY.
	/// </summary>
	internal class ImapItemId : BrametraItemId
	{
		public int UidValidity { get; private set; }
		public int Uid { get; private set; }

		internal ImapItemId(int uidValidity, int uid)
		{
			UidValidity = uidValidity;
			Uid = uid;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("UidValidity: ");
			sb.Append(UidValidity);
			sb.Append("; Uid: ");
			sb.Append(Uid);
			return sb.ToString();
		}
	}
}
