/*
 * Runs queued PST rebuilds one at a time on a background thread. Each PST is renamed to its path
 * plus .original, and PSTRebuild.exe rebuilds it back into the original path. The .original copy
 * is then moved to a numbered name, and a MailboxContext with RebuildSuccess or RebuildFail is
 * posted to the backup queue. Stop sets a flag that both the request loop and the process wait
 * check.
 */
using Brametra.DataAccess.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Brametra.BusinessLogic
{
	internal class PSTRebuildThread
	{
		public const string OriginalExtension = ".original";
		public bool IsRebuilding { get; private set; }

		private BrametraLogger _logger;
		private Thread _thread;
		private bool _stop;
		private SynchronizedQueue<PSTRebuildRequest> _requestQueue;
		private SynchronizedQueue<MailboxContext> _mailboxesToBackupQueue;

		public PSTRebuildThread(BrametraLogger logger, SynchronizedQueue<PSTRebuildRequest> requestQueue,
			SynchronizedQueue<MailboxContext> mailboxesToBackupQueue)
		{
			this._requestQueue = requestQueue;
			this._mailboxesToBackupQueue = mailboxesToBackupQueue;
			this._logger = logger;
		}

		internal void Start()
		{
			_thread = new Thread(_Run);
			_thread.Name = "PSTRebuildThread";
			_thread.IsBackground = true;
			_thread.Start();
		}

		internal void Stop()
		{
			// Waits at most three seconds; as a background thread it does not keep the process
			// alive if it is still running.
			_stop = true;
			if (_thread.IsAlive)
			{
				_thread.Join(new TimeSpan(0, 0, 3));
			}
		}

		private void _Run()
		{
			while (true)
			{
				PSTRebuildRequest request = _requestQueue.Get();
				// Checked after Get, so a request taken at stop time is dropped.
				if (_stop)
				{
					return;
				}

				// A null from Get means no request is waiting: the loop polls again after one
				// second.
				if (request == null)
				{
					Thread.Sleep(1000);
					continue;
				}

				IsRebuilding = true;
				_logger.LogInfo("Starting the rebuilding of PST: " + request.Path);
				try
				{
					//rename current file and recreate a new one
					string originalPath = request.Path + OriginalExtension;
					// An existing .original copy is kept as the input, and the file at
					// request.Path is not moved.
					if (!File.Exists(originalPath))
					{
						File.Move(request.Path, originalPath);
					}

					//call and wait for pstrebuild to finish
					_StartProcess(originalPath, request);
				}
				catch (Exception ex)
				{
					_logger.LogError(ex);
				}
				
				IsRebuilding = false;
			}
		}

		/// <summary>
		/// Polls the process once a second. On stop it kills the process and returns before any
		/// rename or result, leaving the .original copy in place. Otherwise, after exit, an exit
		/// code of 0 posts RebuildSuccess; any other code deletes the new file and posts
		/// RebuildFail. Errors are logged as warnings and post nothing.
		/// </summary>
		private void _StartProcess(string originalPath, PSTRebuildRequest request)
		{
			try
			{
				using (Process process = new Process())
				{
					process.StartInfo.FileName = "PSTRebuild.exe";
					process.StartInfo.Arguments = string.Format("\"{0}\" \"{1}\"", originalPath, request.Path);
					process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					process.Start();

					_logger.LogInfo("Started the rebuilding of PST: " + request.Path);

					do
					{
						if (!process.HasExited)
						{
							if (_stop)
							{
								_logger.LogInfo("Killing the PSTRebuild process");
								process.Kill();
								return;
							}

							process.Refresh();
						}
					} while (!process.WaitForExit(1000));
					
					_RenameFile(originalPath);

					if (process.ExitCode == 0)
					{
						_logger.LogInfo("The rebuilding of PST has been finished: " + request.Path);
						_mailboxesToBackupQueue.Put(
							new MailboxContext(request.Mailbox, MailboxContext.MailboxState.RebuildSuccess));
					}
					else
					{
						if (File.Exists(request.Path))
						{
							File.Delete(request.Path);
						}
						_mailboxesToBackupQueue.Put(
							new MailboxContext(request.Mailbox, MailboxContext.MailboxState.RebuildFail));
					}
				}
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex.ToString());
			}
		}

		/// <summary>
		/// Moves the .original copy to the first free numbered name, for example x.pst.original.2
		/// when x.pst.original.1 already exists.
		/// </summary>
		private void _RenameFile(string originalPath)
		{
			if (!File.Exists(originalPath))
			{
				return;
			}

			string newPath;
			int i = 1;
			while (true)
			{
				newPath = string.Format("{0}.{1}", originalPath, i);
				if (!File.Exists(newPath))
				{
					File.Move(originalPath, newPath);
					break;
				}
				i++;
			}
		}
	}
}
