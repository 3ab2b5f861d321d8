/*
 * Two small holders. MailboxContext pairs a mailbox with its PST rebuild outcome (Ok by default)
 * and is what the rebuild thread posts to the backup queue. PSTRebuildRequest names the mailbox
 * and the PST path to rebuild.
 */
using Brametra.DataAccess.Common;

namespace Brametra.BusinessLogic
{
	public class MailboxContext
	{
		public enum MailboxState { Ok, RebuildSuccess, RebuildFail }
		public BrametraMailbox Mailbox { get; set; }
		public MailboxState State { get; private set; }

		public MailboxContext(BrametraMailbox mailbox, MailboxState state = MailboxState.Ok)
		{
			this.Mailbox = mailbox;
			this.State = state;
		}
	}

	public class PSTRebuildRequest
	{
		public BrametraMailbox Mailbox { get; set; }
		public string Path { get; set; }

		public PSTRebuildRequest(BrametraMailbox mailbox, string path)
		{
			this.Mailbox = mailbox;
			this.Path = path;
		}
	}
}
