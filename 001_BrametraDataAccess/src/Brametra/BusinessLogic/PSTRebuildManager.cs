/*
 * Owns one background rebuild thread, started on the first RebuildPST call, and feeds it requests
 * through a queue it shares with that thread; results come back on the caller's
 * mailboxesToBackupQueue.
 */
using Brametra.DataAccess.Common;

namespace Brametra.BusinessLogic
{
	internal class PSTRebuildManager
	{
		private BrametraLogger _logger;
		private PSTRebuildThread _thread;
		private SynchronizedQueue<PSTRebuildRequest> _requestQueue = new SynchronizedQueue<PSTRebuildRequest>();
		private SynchronizedQueue<MailboxContext> _mailboxesToBackupQueue;

		public PSTRebuildManager(
			BrametraLogger logger,
			SynchronizedQueue<MailboxContext> mailboxesToBackupQueue)
		{
			_logger = logger;
			_mailboxesToBackupQueue = mailboxesToBackupQueue;
		}

		/// <summary>
		/// True while a renamed .original copy of the file exists next to it, as left by a rebuild
		/// that was killed before finishing.
		/// </summary>
		public bool HasFileToBeRebuilt(string path)
		{
			return System.IO.File.Exists(path + PSTRebuildThread.OriginalExtension);
		}

		public void RebuildPST(BrametraMailbox mailbox, string path)
		{
			if (_thread == null)
			{
				_thread = new PSTRebuildThread(_logger, _requestQueue, _mailboxesToBackupQueue);
				_thread.Start();
			}

			_requestQueue.Put(new PSTRebuildRequest(mailbox, path));
		}

		public bool IsRebuilding()
		{
			if (_thread == null)
			{
				return false;
			}
			// Busy while requests wait in the queue or the thread is handling one.
			return _requestQueue.Count > 0 || _thread.IsRebuilding;
		}

		public void Stop()
		{
			if (_thread != null)
			{
				_thread.Stop();
			}
		}
	}
}
