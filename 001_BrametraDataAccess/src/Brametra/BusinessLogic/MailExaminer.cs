/*
 * Examines one mailbox without copying it. ConnectToSource creates the source data service and its
 * worker thread and checks the credentials. Examine then scans the folder tree and, when asked,
 * reads every item in batches to count items and bytes. Each source operation is a request put on
 * requestQueue_ whose reply is read with GetSourceResponse before the next step. Progress is kept
 * in the shared pi_ object (folder tree under Root, counters, last messages) and handed to the
 * caller's callback. At the end Examine writes the folder list and totals to OutputFilePath and
 * keeps the summary for GetSummary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brametra.DataAccess.Common;

namespace Brametra.BusinessLogic
{
	public class MailExaminer : MailTool
	{
		/// <summary>
		/// Set by ConnectToSource and again by Examine; when it is null, SendProgress still logs
		/// and checks state but reports nothing.
		/// </summary>
		protected event CopyingProgressDelegate OnSendProgress;
		public delegate void CopyingProgressDelegate(CopyingProgressInformation progressInformation);
		/// <summary>
		/// One progress object for the whole run; every callback receives this same instance, so a
		/// handler that keeps it will see later changes.
		/// </summary>
		private CopyingProgressInformation pi_ = new CopyingProgressInformation();
		/// <summary>
		/// Filled only after Examine completes without a stop; empty until then.
		/// </summary>
		private string summary_ = "";
		/// <summary>
		/// Set by ExtractUsername and used in the completion message when the EWS config names no
		/// target mailbox.
		/// </summary>
		private string username_ = "";

		public string OutputFilePath { get; set; }
		public int TotalDisconnectionTimeInMinutes { get; set; }

		public MailExaminer(int taskID, string logsDir = "",
			BrametraLogger.LoggingLevel level = BrametraLogger.LoggingLevel.DEBUG)
			: base(taskID, $"Task: {taskID}", logsDir, level, true)
		{
			LoadConfigFromIni();

			// Thread names prefix the connection error messages. In .NET Framework a thread's Name
			// can be set only once, so it is set only when the thread has no name yet.
			if (Thread.CurrentThread.Name == null)
			{
				Thread.CurrentThread.Name = "Main thread";
			}
		}

		/// <summary>
		/// AppSettings.Load runs before GetAppProperty so the disconnection time is read from the
		/// loaded Common section.
		/// </summary>
		private void LoadConfigFromIni()
		{
			AppSettings.Load();

			TotalDisconnectionTimeInMinutes = AppSettings.GetAppProperty<int>(
				AppPropertySection.Common, AppPropertyId.TotalDisconnectionTimeInMinutes);
		}

		/// <summary>
		/// Must run before Examine, which uses the source_ created here. It stores the callback,
		/// applies the worker settings, creates the source, starts the source thread, hooks the
		/// source callbacks and only then sends the connect request. On success State ends as
		/// Stopped; on failure the source is closed and the exception is rethrown.
		/// </summary>
		public void ConnectToSource(
			BrametraConfig sourceConfig,
			CopyingProgressDelegate onSendProgress)
		{
			OnSendProgress = onSendProgress;
			ExtractUsername(sourceConfig);

			ApplyWorkerSettings(sourceConfig);

			CreateSource(sourceConfig);

			StartSourceThread();

			//setup delegates
			source_.OnReadingItemPropertiesFailed = OnReadingItemPropertiesFailed;
			source_.OnSendProgressMessage = OnSendProgressMessage;

			State = States.Running;

			ConnectToSource();
		}

		/// <summary>
		/// Takes Username from an EwsConfig or ImapConfig; any other config type leaves username_
		/// empty.
		/// </summary>
		private void ExtractUsername(BrametraConfig config)
		{
			username_ = "";

			if (config is EwsConfig)
			{
				username_ = ((EwsConfig)config).Username;
			}

			if (config is ImapConfig)
			{
				username_ = ((ImapConfig)config).Username;
			}
		}

		/// <summary>
		/// Clears the download and mailbox counters, then checks the credentials with a connect
		/// request. A BrametraConnectionException is reported with the thread-name prefix and
		/// rethrown as its inner exception when it has one, else as itself. A stop or any other
		/// error is rethrown unchanged. Each failure path closes the source first and leaves State
		/// as Stopped.
		/// </summary>
		private void ConnectToSource()
		{
			pi_.ClearDataDownloaded();

			pi_.ClearMailboxesCouinters();

			try
			{
				SendProgress("Checking credentials...");

				requestQueue_.Put(new SourceConnectRequest());
				GetSourceResponse();

				// State goes back to Stopped after a successful check; _Examine sets it to Running
				// again.
				State = States.Stopped;
			}
			catch (BrametraConnectionException cex)
			{
				SendProgress($"{Thread.CurrentThread.Name} - " + StringUtils.ExtractConnectionErrorDescription(cex));

				SafeCloseDataService(source_);

				LogError(cex);
				
				State = States.Stopped;

				if (cex.InnerException != null)
				{
					throw cex.InnerException;
				}
				else
				{
					throw cex;
				}
				
			}
			catch (BrametraStopException)
			{
				LogInfo("Backing up process was canceled.");

				SafeCloseDataService(source_);

				State = States.Stopped;
				throw;
			}
			catch (System.Exception ex)
			{
				SafeCloseDataService(source_);

				LogError(ex);
				
				State = States.Stopped;

				throw;
			}


		}

		/// <summary>
		/// Runs the examination and sends the completion message without a state check. A
		/// BrametraStopException ends the call quietly, so after a stop no summary or report is
		/// written; other exceptions propagate from _Examine. On success the summary is logged and
		/// the report is written in UTF-8 to OutputFilePath, replacing any existing file.
		/// </summary>
		public void Examine(CopyingProgressDelegate onSendProgress, bool checkContent)
		{
			pi_.ClearDataDownloaded();
			 
			try
			{
				OnSendProgress = onSendProgress;

				_Examine(checkContent);

				var ewsConfig = source_.Config as EwsConfig;

				// The target mailbox of an EWS config takes precedence over the login name in the
				// completion message.
				if (ewsConfig != null && !string.IsNullOrEmpty(ewsConfig.TargetMailbox))
				{
					SendProgress($"Completed mailbox {ewsConfig.TargetMailbox}", false);
				}
				else
				{
					SendProgress($"Completed mailbox {username_}", false);
				}
			}
			catch (BrametraStopException)
			{
				return;
			}

			summary_ = pi_.GetSummary();
			logger_.AddTextToLog(summary_);

			using (var w = new System.IO.StreamWriter(
				System.IO.File.Open(OutputFilePath, System.IO.FileMode.Create),
				System.Text.UTF8Encoding.UTF8))
			{
				w.WriteLine(pi_.GetFolderList());
				if (pi_.Root != null)
				{
					w.WriteLine($"Total items: {pi_.Root.SubtreeTotalItemCount}");
				}
				// The "bytes" entry receives each item batch's size in AnalyzeItems; with
				// checkContent false no batch adds to it.
				w.WriteLine($"Total size: {pi_.DataDownloaded["bytes"]}");
				foreach (var data in pi_.DataDownloaded)
				{
					w.WriteLine("{0}: {1}", data.Key, data.Value);
				}
			}
		}

		/// <summary>
		/// Opens the source, builds the folder tree under pi_.Root and, if checkContent is true,
		/// reads the items of every folder; the loop returns after the first full pass. Invalid
		/// credentials and connection errors add a notification to the last mailbox result and then
		/// go to ProcessConnectionIssue, whose wrapped exception reaches the outer handlers. Those
		/// handlers mark in-process folders as processed, send an empty progress without a state
		/// check, close the source and rethrow.
		/// </summary>
		private void _Examine(bool checkContent)
		{
			State = States.Running;

			try
			{
				pi_.MakeNewAttempt();

				while (true)
				{
					try
					{
						SendProgress("Opening source");

						requestQueue_.Put(new SourceOpenRequest());
						GetSourceResponse();
						CheckState();

						BrametraFolder sourceMailboxFolder = source_.OpenMailbox().GetRootFolder();
						logger_.LogDebug("blabla");

						SendProgress("Scanning folders.");
						BuildSourceFolderTree(sourceMailboxFolder.Id, pi_.Root);

						if (checkContent)
						{
							AnalyzeFolder(sourceMailboxFolder.Id, pi_.Root);

						}

						SafeCloseDataService(source_);

						State = States.Stopped;

						return;
					}
					catch (BrametraInvalidUsernameOrPasswordException iex)
					{
						// Last() requires RunResult.MailboxesResults to hold at least one entry.
						RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Error, "Invalid username or password."));

						ProcessConnectionIssue(iex);

						continue;
					}
					catch (BrametraConnectionException cex)
					{
						string desc = StringUtils.ExtractConnectionErrorDescription(cex);
						SendProgress($"{Thread.CurrentThread.Name} - " + desc);

						RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Warning, desc));

						ProcessConnectionIssue(cex);

						continue;
					}
				}
			}
			catch (BrametraStopException)
			{
				LogInfo("Backing up process was canceled.");

				ResetFolderProcessingState(pi_.Root);
				// Fix progress bars stuck at 100% issue
				SendProgress("", false);

				SafeCloseDataService(source_);

				State = States.Stopped;
				throw;
			}
			catch (System.Exception ex)
			{
				var strm = ex.Message;
				// An error whose message is exactly "Service operation fails" is logged but not
				// added to the run notifications.
				if (strm != "Service operation fails")
					RunResult.Notifications.Add(new Notification(MailboxResultStatus.Error, strm));

				ResetFolderProcessingState(pi_.Root);
				// Fix progress bars stuck at 100% issue
				SendProgress("", false);

				SafeCloseDataService(source_);

				LogError(ex);
				
				State = States.Stopped;
				throw;
			}

		}

		/// <summary>
		/// Works depth first: every subfolder is analyzed before the items of the folder itself.
		/// Subfolder nodes are keyed by display name and created on first sight. A node already
		/// marked Processed is skipped, so a later pass over the same tree visits only unfinished
		/// folders. The node is InProcess while its items are read and Processed afterwards.
		/// </summary>
		private void AnalyzeFolder(BrametraFolderId sourceFolderId, FolderCopyingProgressInformation fpi)
		{
			List<BrametraFolder> sourceFolders = GetSourceFolders(sourceFolderId);
			fpi.ChildFolderCount = sourceFolders.Count;

			//analyze subfolders
			foreach (var subFolder in sourceFolders)
			{
				if (!fpi.SubFolders.ContainsKey(subFolder.DisplayName))
				{
					fpi.SubFolders[subFolder.DisplayName] =
							new FolderCopyingProgressInformation(fpi, subFolder.DisplayName);
				}


				//if this subfolder has been processed, no need to do it again
				if (fpi.SubFolders[subFolder.DisplayName].State == FolderProgressState.Processed)
				{
					continue;
				}

				// TotalItemCount starts from the folder's reported count; AnalyzeItems raises it
				// if more items are returned.
				fpi.SubFolders[subFolder.DisplayName].TotalItemCount = subFolder.TotalCount;

				SendProgress("");

				SendProgress($"Processing folder {subFolder.DisplayName}.");
				AnalyzeFolder(subFolder.Id, fpi.SubFolders[subFolder.DisplayName]);
				SendProgress($"Completed folder {subFolder.DisplayName}.");

			}


			//analyze items in this folder
			SendProgress("");

			fpi.State = FolderProgressState.InProcess;
			AnalyzeItems(sourceFolderId, fpi);
			fpi.State = FolderProgressState.Processed;
		}

		/// <summary>
		/// Reads the folder's items in batches: it binds each batch's first-class properties, loads
		/// its attachments, then adds the batch to the read and byte counters. A batch closes at
		/// the last item, at ItemsPageSize items, or once the summed size reaches
		/// ItemsMaxTotalSize, so a batch can pass that size by its last item. For example, 250
		/// items with a page size of 100 and no size limit reached give batches of 100, 100 and 50.
		/// With SavedItemCount 0 the detail messages then read 1 to 100, 101 to 200 and 201 to 250.
		/// </summary>
		private void AnalyzeItems(BrametraFolderId sourceFolderId, FolderCopyingProgressInformation fpi)
		{
			List<BrametraItem> sourceFolderItems = GetSourceFolderItems(sourceFolderId);

			// One-based number of the first item in the next batch, continuing after items already
			// saved in this node.
			int itemCopiedOrSkippedCount = fpi.SavedItemCount + 1;

			// Sets SkippedItemCount to zero.
			fpi.SkippedItemCount -= fpi.SkippedItemCount;
			fpi.MatchedItemCount = sourceFolderItems.Count;
			// TotalItemCount only grows: a reported count smaller than the fetched list is
			// replaced by the list size.
			if (sourceFolderItems.Count > fpi.TotalItemCount)
			{
				fpi.TotalItemCount = sourceFolderItems.Count;
			}

			SendProgress($"");

			// Minimize the memory use and change the higher limit
			List<BrametraItem> itemsToBeCopied = new List<BrametraItem>();
			BrametraItem lastItem = null;

			// One set shared by all batches of this folder and passed to every attachment request.
			HashSet<BrametraItem> failedItems = new HashSet<BrametraItem>();

			long matchedItemsTotalSize = 0;


			for (int i = 0; i < sourceFolderItems.Count; i++)
			{
				lastItem = sourceFolderItems[i];
				itemsToBeCopied.Add(lastItem);

				matchedItemsTotalSize += lastItem.Size;

				if (i < sourceFolderItems.Count - 1 &&
					itemsToBeCopied.Count < source_.Config.ItemsPageSize &&
					matchedItemsTotalSize < source_.Config.ItemsMaxTotalSize)
				{
					continue;
				}

				if (itemsToBeCopied.Count == 0)
				{
					SendProgress();
					continue;
				}


				logger_.LogDebug($"matchedItemsTotalSize: {matchedItemsTotalSize}; "
					+ $"ItemsMaxTotalSize: {source_.Config.ItemsMaxTotalSize}");
				logger_.LogDebug($"Count: {itemsToBeCopied.Count}; "
					+ $"ItemsPageSize: {source_.Config.ItemsPageSize}");

				BrametraPropertySet propertyToRead = new BrametraPropertySet(BrametraBasePropertySet.FirstClassProperties);

				List<BrametraItem> sourceItems = null;
				try
				{
					SendProgress("", true, $"Checking items {itemCopiedOrSkippedCount} to " +
						$"{itemCopiedOrSkippedCount + itemsToBeCopied.Count - 1} from folder {fpi.DisplayName}");

					requestQueue_.Put(new SourceBindToItemsRequest(itemsToBeCopied, propertyToRead));
					sourceItems = ((SourceBindToItemsResponse)GetSourceResponse()).Items;


					SendProgress("", true,
						$"Checking attachments for items {itemCopiedOrSkippedCount} " +
						$"to " +
						$"{itemCopiedOrSkippedCount + sourceItems.Count - 1} from folder {fpi.DisplayName}");

					requestQueue_.Put(new SourceLoadAttachmentsRequest(sourceItems, failedItems));
					GetSourceResponse();

					fpi.ReadItemCount += sourceItems.Count;
					pi_.TotalItemsReceived += sourceItems.Count;
					// Adds the bound items' sizes to the byte total written to the report.
					pi_.DataDownloaded["bytes"] += sourceItems.Sum(x => x.Size);

				}
				catch (BrametraConnectionException)
				{
					// Connection failures and stop requests end the whole examination instead of
					// skipping the batch.
					throw;
				}
				catch (BrametraStopException)
				{
					throw;
				}
				catch (System.Exception ex)
				{
					// Any other error is logged and the batch is skipped; the loop goes on with
					// the next batch.
					logger_.LogError(ex);
				}

				// If binding failed, sourceItems is null and the counter advances by the batch
				// size, so the numbering stays in step.
				itemCopiedOrSkippedCount += sourceItems != null ? sourceItems.Count : itemsToBeCopied.Count;

				matchedItemsTotalSize = 0;
				itemsToBeCopied.Clear();

				// Forces a collection after each batch so the bound items can be reclaimed before
				// the next one is read.
				System.GC.Collect();
			}
		} //AnalyzeItems

		/// <summary>
		/// Walks the whole subtree and turns every InProcess node into Processed, so no node is
		/// left in progress after a stop or failure.
		/// </summary>
		private void ResetFolderProcessingState(FolderCopyingProgressInformation fpi)
		{
			if (fpi.State == FolderProgressState.InProcess)
			{
				fpi.State = FolderProgressState.Processed;
			}

			foreach (var subFpi in fpi.SubFolders.Values)
			{
				ResetFolderProcessingState(subFpi);
			}
		}


		/// <summary>
		/// Pages through the child folders 300 at a time from offset 0, advancing the shared
		/// folderView.Offset while the source reports more. Each page is filtered through
		/// SkipFolderToRead when SkipUndocumentedFolders is set and sorted by display name, null
		/// names first. Every kept folder gets a node under fpi and is visited recursively.
		/// ChildFolderCount is overwritten by each page's unfiltered count, so after several pages
		/// it holds the last page's count.
		/// </summary>
		private void BuildSourceFolderTree(BrametraFolderId sourceFolderId, FolderCopyingProgressInformation fpi)
		{
			BrametraFindFoldersResults sourceFolders = null;
			int moreAvailableOffset = 0;

			var folderView = new BrametraFolderView(300, moreAvailableOffset, BrametraOffsetBasePoint.Beginning);
			folderView.PropertySet = new BrametraPropertySet(BrametraBasePropertySet.IdOnly);
			folderView.PropertySet.Add(BrametraFolderSchema.DisplayName);
			folderView.PropertySet.Add(BrametraFolderSchema.HasSubfolders);
			folderView.PropertySet.Add(BrametraFolderSchema.TotalCount);
			folderView.PropertySet.Add(BrametraFolderSchema.FolderClass);
			do
			{
				CheckState();

				requestQueue_.Put(new SourceFindFoldersRequest(sourceFolderId, folderView));
				sourceFolders = ((SourceFindFoldersResponse)GetSourceResponse()).Results;

				fpi.ChildFolderCount = sourceFolders.Folders.Count; //total count

				List<BrametraFolder> sortedFolders = new List<BrametraFolder>();
				foreach (var sourceFolder in sourceFolders.Folders)
				{
					if (SkipUndocumentedFolders &&
						source_.SkipFolderToRead(sourceFolder.FolderClass, sourceFolder.DisplayName, sourceFolder.WellKnownFolderName))
					{
						continue;
					}
					sortedFolders.Add(sourceFolder);
				}

				sortedFolders.Sort((x, y) =>
					x.DisplayName == null && y.DisplayName == null ? 0 :
						x.DisplayName == null ? -1 :
						y.DisplayName == null ? 1 : x.DisplayName.CompareTo(y.DisplayName));

				foreach (var sourceFolder in sortedFolders)
				{
					// Existing nodes are reused, so same-named folders under one parent share a
					// node, and a node's TotalItemCount is set only when the node is created.
					if (!fpi.SubFolders.ContainsKey(sourceFolder.DisplayName))
					{
						fpi.SubFolders[sourceFolder.DisplayName] =
								new FolderCopyingProgressInformation(fpi, sourceFolder.DisplayName);
						fpi.SubFolders[sourceFolder.DisplayName].TotalItemCount = sourceFolder.TotalCount;

						//270-530 - i suspect that the folders are counted more than once
						SendProgress();
					}

					BuildSourceFolderTree(sourceFolder.Id,
							fpi.SubFolders[sourceFolder.DisplayName]);

				}

				folderView.Offset += 300;

			} while (sourceFolders.MoreAvailable);

		}

		/// <summary>
		/// Logs the error and always throws a BrametraException wrapping it; this method never
		/// returns normally.
		/// </summary>
		private void ProcessConnectionIssue(Brametra.DataAccess.Common.BrametraException cex)
		{
			logger_.LogError(cex);

			throw new BrametraException(
				"All connection attempts were unsuccessful.", cex);
		}

		internal void OnSendProgressMessage(string message)
		{
			SendProgress(message);
		}

		internal void OnReadingItemPropertiesFailed(BrametraPropertyBag propertiesRead,
			Dictionary<BrametraPropertyDefinitionBase, string> readingPropertiesIssues)
		{
		}

		/// <summary>
		/// Forwards message and checkState to the overload below; sendMessageOnly is not used.
		/// </summary>
		protected override void SendProgress(string message = "", bool checkState = true, bool sendMessageOnly = false)
		{
			SendProgress(message, checkState);
		}

		/// <summary>
		/// Logs the message and the detail text when they are non-empty, copies both onto pi_ and
		/// passes pi_ to the callback if one is set. It then runs CheckState unless checkState is
		/// false. Calls with an empty message still hand pi_ and its current counters to the
		/// callback.
		/// </summary>
		protected void SendProgress(string message = "", bool checkState = true, string detailMessage = "")
		{
			if (!string.IsNullOrEmpty(message))
			{
				LogInfo(message);
			}

			if (!string.IsNullOrEmpty(detailMessage))
			{
				LogInfo(detailMessage);
			}

			if (OnSendProgress != null)
			{
				pi_.Message = message;
				pi_.DetailMessage = detailMessage;
				OnSendProgress(pi_);
			}

			if (checkState)
			{
				CheckState();
			}
		}

		public string GetSummary()
		{
			return summary_;
		}
	}
}
