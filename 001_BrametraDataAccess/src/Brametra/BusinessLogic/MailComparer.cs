using Brametra.DataAccess.Common;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Brametra.BusinessLogic
{
	/// <summary>
	/// Compares a source and a destination mailbox folder by folder and item by item, recording
	/// differences in pi_.
	/// </summary>
	public class MailComparer : MailTool
	{
		public delegate void ComparisonProgressDelegate(ComparisonProgressInformation progressInformation);
		protected event ComparisonProgressDelegate OnSendProgress;
		private ComparisonProgressInformation pi_ = new ComparisonProgressInformation();

		/// <summary>
		/// Logs at DEBUG level.
		/// </summary>
		public MailComparer()
			: base(0, "", "", BrametraLogger.LoggingLevel.DEBUG)
		{
		}

		/// <summary>
		/// Always returns false; results are reported through progress callbacks and the summary
		/// written to the log.
		/// </summary>
		public bool Compare(BrametraConfig sourceConfig, BrametraConfig destConfig,
			ComparisonProgressDelegate onSendProgress)
		{
			OnSendProgress = onSendProgress;
			ApplyWorkerSettings(sourceConfig);
			ApplyWorkerSettings(destConfig);
			CreateSource(sourceConfig);
			StartSourceThread();
			CreateDest(destConfig);
			source_.OnSendProgressMessage = message => SendProgress(message);
			dest_.OnSendProgressMessage = message => SendProgress(message);
			State = States.Running;
			Compare();
			logger_.AddTextToLog(GetSummary());
			return false;
		}

		void Compare()
		{
			try
			{
				// Connection errors retry the whole comparison from the start after a 120-second
				// wait; any other error leaves the loop.
				while (true)
				{
					try
					{
						SendProgress("Opening source...");
						source_.Open();
						CheckState();
						SendProgress("Opening destination...");
						if (dest_.Open())
						{
							BrametraFolder sourceRootFolder = source_.OpenMailbox().GetRootFolder();
							// Only the first mailbox found at the destination is compared.
							BrametraFolder destRootFolder = dest_.FindMailboxes().Mailboxes[0].GetRootFolder();
							pi_ = new ComparisonProgressInformation();
							CompareFolders(sourceRootFolder.Id, destRootFolder.Id, pi_.Root);
						}
						SafeCloseDataService(dest_);
						SafeCloseDataService(source_);
						State = States.Stopped;
						break;
					}
					catch (BrametraConnectionException ex)
					{
						// Both services are closed before waiting so the next attempt reopens
						// them.
						logger_.LogError(ex);
						SafeCloseDataService(dest_);
						SafeCloseDataService(source_);
						sourceFolderItems_ = null;
						destFolderItems_ = null;
						SendProgress("Waiting before next attempt to connect...");
						WaitBeforeNextAttempt(120);
					}
				}
			}
			catch (BrametraStopException)
			{
				SafeCloseDataService(dest_);
				SafeCloseDataService(source_);
				State = States.Stopped;
			}
			catch (Exception ex)
			{
				SafeCloseDataService(dest_);
				SafeCloseDataService(source_);
				LogError(ex);
				State = States.Stopped;
				// Other errors are logged, then rethrown after cleanup so the caller sees them.
				throw;
			}
		}

		/// <summary>
		/// Recurses into matched subfolders first, then compares this folder's own items.
		/// </summary>
		void CompareFolders(BrametraFolderId sourceFolderId, BrametraFolderId destFolderId, FolderComparisonProgressInformation fpi)
		{
			var sourceSubFolders = FindSubFolders(source_, sourceFolderId);
			var destSubFolders = FindSubFolders(dest_, destFolderId);
			// Source subfolders with no match get an entry with no destination name.
			foreach (BrametraFolder sourceSubFolder in sourceSubFolders)
			{
				fpi.AddSubFolder(new FolderComparisonProgressInformation(sourceSubFolder.DisplayName));

				BrametraFolder destSubFolder = FindFolder(sourceSubFolder, destSubFolders);
				if (destSubFolder == null)
				{
					SendProgress();
					continue;
				}

				fpi.LastSubFolder.DestDisplayName = destSubFolder.DisplayName;
				SendProgress();
				CompareFolders(sourceSubFolder.Id, destSubFolder.Id, fpi.LastSubFolder);
				// Matched destination folders are removed so the loop below sees only folders
				// missing from the source.
				destSubFolders.Folders.Remove(destSubFolder);
			}
			foreach (BrametraFolder destSubFolder in destSubFolders)
			{
				// Empty source name marks a folder present only at the destination.
				fpi.AddSubFolder(new FolderComparisonProgressInformation("", destSubFolder.DisplayName));
				SendProgress();
			}
			CompareItemsFor(sourceFolderId, destFolderId, fpi);
			// The item caches are cleared after each folder so the next folder loads its own
			// items.
			sourceFolderItems_ = null;
			destFolderItems_ = null;
			fpi.State = FolderProgressState.Processed;
		}

		private void CompareItemsFor(BrametraFolderId sourceFolderId, BrametraFolderId destFolderId, FolderComparisonProgressInformation fpi)
		{
			SendProgress("Analyzing the source folder.");
			if (sourceFolderItems_ == null)
				sourceFolderItems_ = GetSourceFolderItems(sourceFolderId);
			// Iterates a copy because matched items are removed from the cached list inside the
			// loop.
			var filteredSourceFolderItems = new List<BrametraItem>(sourceFolderItems_);
			fpi.FoundSourceItemCount += filteredSourceFolderItems.Count;
			SendProgress();

			SendProgress("Analyzing the destination folder.");
			if (destFolderItems_ == null)
				destFolderItems_ = GetDestFolderItems(destFolderId);
			fpi.FoundDestItemCount = destFolderItems_.Count;
			SendProgress();

			BrametraItem sourceItem = null;
			BrametraItem destItem = null;
			for (int i = 0; i < filteredSourceFolderItems.Count; i++)
			{
				sourceItem = filteredSourceFolderItems[i];

				// Items whose class the destination does not store are neither counted as missing
				// nor compared.
				if (dest_.SkipItemToSave(sourceItem.ItemClass))
					continue;

				// Linear search per item, so a folder of n source and m destination items costs up
				// to n×m checks.
				destItem = FindItem(sourceItem, destFolderItems_);
				if (destItem == null)
				{
					fpi.MissedInDestinationItemCount++;
					SendProgress();
					continue;
				}

				CompareItems(sourceItem, destItem, fpi);
				sourceFolderItems_.Remove(sourceItem);
				destFolderItems_.Remove(destItem);
			}

			// Items left after matching exist only at the destination; each adds one to the
			// missing-in-source count.
			foreach (BrametraItem destItemExcessive in destFolderItems_)
			{
				fpi.MissedInSourceItemCount++;
			}

			SendProgress();
		}

		private void CompareItems(BrametraItem sourceItem, BrametraItem destItem, FolderComparisonProgressInformation fpi)
		{
			ItemComparisonProgressInformation ipi = new ItemComparisonProgressInformation(sourceItem.UniqueId);
			var bindPropertySet = new BrametraPropertySet(BrametraBasePropertySet.FirstClassProperties);
			// Both items are rebound with first-class properties so the property lists are
			// comparable.
			ipi.SourceItem = source_.BindToItem(sourceItem, bindPropertySet);
			ipi.DestItem = dest_.BindToItem(destItem, bindPropertySet);
			List<BrametraPropertyDefinition> sourcePds = ipi.SourceItem.GetAllProperties().SavePropertyDefinitionsToList();
			List<BrametraPropertyDefinition> destPds = ipi.DestItem.GetAllProperties().SavePropertyDefinitionsToList();
			// Attachments are excluded from the property comparison.
			sourcePds.Remove(BrametraItemSchema.Attachments);
			destPds.Remove(BrametraItemSchema.Attachments);
			foreach (BrametraPropertyDefinition sourcePd in sourcePds)
			{
				if (destPds.Contains(sourcePd))
				{
					CompareProperties(sourcePd, ipi.SourceItem, ipi.DestItem, ipi);
					// Matched properties are removed so the remaining destination ones are those
					// absent from the source.
					destPds.Remove(sourcePd);
				}
				else
				{
					if (!IsNoPropertyOK(sourcePd, ipi.SourceItem))
						ipi.MissedInDestinationProperties.Add(sourcePd);
				}
			}
			foreach (BrametraPropertyDefinition destPd in destPds)
			{
				if (!IsNoPropertyOK(destPd, ipi.DestItem))
					ipi.MissedInSourceProperties.Add(destPd);
			}

			// Only items with a difference are recorded and logged; identical ones just increase
			// the equal count.
			if (!ipi.IsEmpty())
			{
				fpi.AddItem(ipi);
				LogItems(ipi.SourceItem, ipi.DestItem);
			}
			else
			{
				fpi.EqualItemsCount++;
			}

			SendProgress();
		}

		/// <summary>
		/// True when a property missing on the other side holds only a default, so its absence is
		/// not a difference.
		/// </summary>
		private bool IsNoPropertyOK(BrametraPropertyDefinition pd, BrametraItem item)
		{
			if (pd == BrametraEmailMessageSchema.ToRecipients ||
				pd == BrametraEmailMessageSchema.CcRecipients ||
				pd == BrametraEmailMessageSchema.BccRecipients)
			{
				var collection = item.GetProperty(pd) as BrametraEmailAddressCollection;
				return collection == null || collection.Count == 0;
			}
			else if (pd == BrametraItemSchema.Body)
			{
				// An empty body is what a destination that always holds one writes for an item
				// without a body.
				var body = item.GetProperty(pd) as BrametraMessageBody;
				return body == null || body.Equals(new BrametraMessageBody());
			}
			else if (pd == BrametraItemSchema.Categories)
			{
				var collection = item.GetProperty(pd) as BrametraStringList;
				return collection == null || collection.Count == 0;
			}
			else if (pd == BrametraStickyNoteSchema.NoteColor)
			{
				var noteColor = item.GetProperty(pd) as BrametraStickyNoteColor?;
				// A yellow sticky note counts as default; likewise a position of 0 and a width or
				// height of 100.
				return noteColor == null || noteColor.Value == BrametraStickyNoteColor.Yellow;
			}
			else if (pd == BrametraStickyNoteSchema.NoteX || pd == BrametraStickyNoteSchema.NoteY)
			{
				var notePos = item.GetProperty(pd) as int?;
				return notePos == null || notePos.Value == 0;
			}
			else if (pd == BrametraStickyNoteSchema.NoteWidth || pd == BrametraStickyNoteSchema.NoteHeight)
			{
				var notePos = item.GetProperty(pd) as int?;
				return notePos == null || notePos.Value == 100;
			}

			return false;
		}

		private void CompareProperties(BrametraPropertyDefinition pd, BrametraItem sourceItem,
			BrametraItem destItem, ItemComparisonProgressInformation ipi)
		{
			object sourcePropertyValue = sourceItem.GetProperty(pd);
			object destPropertyValue = destItem.GetProperty(pd);
			// Throws if the source value is null, since Equals is called on it.
			if (sourcePropertyValue.Equals(destPropertyValue))
				return;
			else if (pd == BrametraItemSchema.Size)
			{
				// is same as
				return;
			}
			else if (pd == BrametraItemSchema.ReminderDueBy)
			{
				// Reminder times match when hour, minute and second agree; the date part is
				// ignored, so 09:30:00 on two different days counts as equal.
				if (((DateTime)sourcePropertyValue).Hour == ((DateTime)destPropertyValue).Hour &&
					((DateTime)sourcePropertyValue).Minute == ((DateTime)destPropertyValue).Minute &&
					((DateTime)sourcePropertyValue).Second == ((DateTime)destPropertyValue).Second)
				{
					// is same as
					return;
				}
			}
			ipi.DifferentProperties.Add(pd);
		}

		private BrametraItem FindItem(BrametraItem item, List<BrametraItem> destFolderItems)
		{
			foreach (BrametraItem destItem in destFolderItems)
			{
				// Items without a UniqueId never match.
				if (item.UniqueId != null && destItem.UniqueId != null)
				{
					if (item.UniqueId == destItem.UniqueId)
					{
						return destItem;
					}
				}
			}
			return null;
		}

		private BrametraFolder FindFolder(BrametraFolder sourceFolder, BrametraFindFoldersResults destFolders)
		{
			foreach (BrametraFolder destFolder in destFolders)
			{
				// Well-known folders match by their well-known name; other folders, and a
				// destination folder without one (as the copier falls back), match by exact
				// display name.
				if (sourceFolder.WellKnownFolderName != null && destFolder.WellKnownFolderName != null)
				{
					if (sourceFolder.WellKnownFolderName.Value != destFolder.WellKnownFolderName.Value)
						continue;
					return destFolder;
				}
				else
				{
					if (sourceFolder.DisplayName == destFolder.DisplayName)
						return destFolder;
				}
			}
			return null;
		}

		private BrametraFindFoldersResults FindSubFolders(BrametraDataService dataservice, BrametraFolderId sourceFolderId)
		{
			BrametraFindFoldersResults subfolders = null;
			var offset = 0;
			// Pages 300 folders at a time, asking for id, name, subfolder flag, count and class.
			var folderView = new BrametraFolderView(300, offset, BrametraOffsetBasePoint.Beginning);
			folderView.PropertySet = new BrametraPropertySet(BrametraBasePropertySet.IdOnly);
			folderView.PropertySet.Add(BrametraFolderSchema.DisplayName);
			folderView.PropertySet.Add(BrametraFolderSchema.HasSubfolders);
			folderView.PropertySet.Add(BrametraFolderSchema.TotalCount);
			folderView.PropertySet.Add(BrametraFolderSchema.FolderClass);
			BrametraFindFoldersResults page;
			do
			{
				page = dataservice.FindFolders(sourceFolderId, folderView);
				if (subfolders == null)
					subfolders = page;
				else
					foreach (BrametraFolder folder in page)
						subfolders.Folders.Add(folder);
				folderView.Offset += 300;
			}
			while (page.MoreAvailable);
			return subfolders;
		}

		protected override void SendProgress(string message = "", bool checkState = true, bool sendMessageOnly = false)
		{
			// Progress is sent only when a callback is set, but the stop state is checked on every
			// call.
			if (OnSendProgress != null)
			{
				pi_.Message = message;
				OnSendProgress(pi_);
			}
			CheckState();
		}

		private void LogItems(BrametraItem sourceItem, BrametraItem destItem)
		{
			var logText = new StringBuilder();
			logText.AppendLine("----------------------------------------------------------------------");
			logText.AppendLine(LogItem("SourceItem", sourceItem));
			logText.AppendLine(LogItem("DestinationItem", destItem));
			logger_.AddTextToLog(logText.ToString());
		}

		private string LogItem(string name, BrametraItem item)
		{
			if (item == null)
				return "";
			// Logging failures are swallowed and produce an empty string so they cannot stop the
			// comparison.
			try
			{
				var properties = item.GetAllProperties().SaveToXmlList();
				// Properties are sorted so source and destination dumps line up for reading.
				properties.Sort();
				var text = new StringBuilder();
				text.Append("<");
				text.Append(name);
				text.Append(">");
				text.Append(string.Join("", properties.ToArray()));
				text.Append("</");
				text.Append(name);
				text.Append(">");
				return FormatXml(text.ToString());
			}
			catch { }
			return "";
		}

		public string GetSummary()
		{
			return pi_.GetSummary();
		}

		#region Private fields

		List<BrametraItem> sourceFolderItems_;
		List<BrametraItem> destFolderItems_;

		#endregion Private fields
	}
}
