using Brametra.DataAccess.Common;
using System.Collections.Generic;

namespace Brametra.BusinessLogic
{
	/// <summary>
	/// Collects notifications, per-mailbox results and log file paths for one run; the collections
	/// are created once and never replaced.
	/// </summary>
	public class RunResult
	{
		public List<Notification> Notifications
		{
			get
			{
				return _warningsErrors;
			}
		}

		public List<MailboxResult> MailboxesResults
		{
			get
			{
				return _mailboxesResults;
			}
		}

		/// <summary>
		/// A set, so adding the same log path twice keeps one entry.
		/// </summary>
		public HashSet<string> LogFiles
		{
			get
			{
				return _logFiles;
			}
		}

		private List<Notification> _warningsErrors = new List<Notification>();
		private List<MailboxResult> _mailboxesResults = new List<MailboxResult>();
		private HashSet<string> _logFiles = new HashSet<string>();
	}
}
