using Brametra.DataAccess.Common;
using System.Collections.Generic;

namespace Brametra.BusinessLogic
{
	/// <summary>
	/// Per-mailbox run totals; counters start at zero and the constructor leaves Duration at zero
	/// and Throttled false.
	/// </summary>
	public class MailboxResult
	{
		/// <summary>
		/// Recipient type and user GUID default to empty strings, not null.
		/// </summary>
		public MailboxResult(string mailboxName, string recipientType = "", string userGuid = "")
		{
			MailboxName = mailboxName;
			UserGuid = userGuid;
			Notifications = new List<Notification>();
			BytesDownloaded = 0;
			ItemsDownloaded = 0;
			FoldersDownloaded = 0;
			RecipientType = recipientType;
		}

		public string MailboxName { get; set; }
		public string UserGuid { get; set; }
		public string RecipientType { get; set; }
		public long BytesDownloaded { get; set; }
		public int ItemsDownloaded { get; set; }
		public int FoldersDownloaded { get; set; }
		public long Duration { get; set; }
		public bool Throttled { get; set; }
		public List<Notification> Notifications { get; set; }
	}
}
