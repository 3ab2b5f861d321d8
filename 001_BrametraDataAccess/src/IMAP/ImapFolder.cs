using Brametra.DataAccess.Common;
using System;
using System.Collections.Generic;

namespace Brametra.DataAccess.IMAP
{
	internal class ImapFolder : BrametraFolder
	{
		private ImapFolderId folderId_;
		private BrametraPropertyBag propertyBag_ = new BrametraPropertyBag();
		private HashSet<string> flags_ = new HashSet<string>();

		/// <summary>
		/// Flags arrive as one string separated by spaces or commas; they are stored lower-cased so
		/// HasFlag matches regardless of case.
		/// </summary>
		public ImapFolder(BrametraDataService dataService, ImapFolderId folderId, string flags)
			:base(dataService)
		{
			folderId_ = folderId;

			if (!string.IsNullOrEmpty(flags))
			{
				// Repeated or adjacent separators yield empty entries, which are stored as an
				// empty flag.
				string[] flagsSplit = flags.Split(new[] { ' ', ',' });
				foreach (string flag in flagsSplit)
				{
					flags_.Add(flag.ToLower());
				}
			}

			DetermineIsInternalFolder();
			DetermineIsWellknownFolder();
		}

		/// <summary>
		/// A folder counts as internal when its id names a well-known folder, or when it carries a
		/// special-use flag such as \All or \Archive.
		/// </summary>
		private void DetermineIsInternalFolder()
		{
			IsInternalFolder = folderId_.WellknownFolderName != null;
			if (!IsInternalFolder)
			{
				if (HasFlag("\\All") || HasFlag("\\Archive") || HasFlag("\\Flagged") || HasFlag("\\Important"))
				{
					IsInternalFolder = true;
				}
			}
		}

		/// <summary>
		/// The first matching flag wins in the order Drafts, Junk, Sent, Trash; a match replaces
		/// the id with one keyed by that well-known name but keeps the server's full name.
		/// </summary>
		private void DetermineIsWellknownFolder()
		{
			BrametraWellKnownFolderName? wellKnowFolder = null;
			if (HasFlag("\\Drafts"))
			{
				wellKnowFolder = BrametraWellKnownFolderName.Drafts;
			}
			else if (HasFlag("\\Junk"))
			{
				wellKnowFolder = BrametraWellKnownFolderName.JunkEmail;
			}
			else if (HasFlag("\\Sent"))
			{
				wellKnowFolder = BrametraWellKnownFolderName.SentItems;
			}
			else if (HasFlag("\\Trash"))
			{
				wellKnowFolder = BrametraWellKnownFolderName.DeletedItems;
			}

			string fullName = null;
			if (folderId_ != null)
			{
				fullName = folderId_.FullName;
			}

			if (wellKnowFolder != null)
			{
				folderId_ = new ImapFolderId((ImapDataService) DataService, wellKnowFolder.Value, fullName);
				propertyBag_[BrametraFolderSchema.WellKnownFolderName] = wellKnowFolder;
				IsInternalFolder = true;
			}
		}

		/// <summary>
		/// The comparison is lower-cased on both sides, so "\\All" matches "\\all".
		/// </summary>
		public bool HasFlag(string flag)
		{
			return flags_.Contains(flag.ToLower());
		}

		#region implemented abstract members of BrametraFolder

		public override BrametraFolderId Id
		{
			get { return folderId_; }
		}

		public bool IsInternalFolder { get; private set; }

		public override bool HasSubfolders
		{
			// These getters cast straight from the bag, so reading a count or HasSubfolders before
			// it is set fails on the unboxing.
			get { return (bool)propertyBag_[BrametraFolderSchema.HasSubfolders]; }
		}

		public override string DisplayName
		{
			get { return (string)propertyBag_[BrametraFolderSchema.DisplayName]; }
			set { propertyBag_[BrametraFolderSchema.DisplayName] = value; }
		}

		public override string FolderClass
		{
			get { return (string) propertyBag_[BrametraFolderSchema.FolderClass]; }
			set { propertyBag_[BrametraFolderSchema.FolderClass] = value; }
		}

		public override int TotalCount
		{
			get { return (int)propertyBag_[BrametraFolderSchema.TotalCount]; }
		}

		public override int UnreadCount
		{
			get { return (int)propertyBag_[BrametraFolderSchema.UnreadCount]; }
		}

		/// <summary>
		/// Resolution order: an explicit bag value, then the id's own well-known name, and
		/// otherwise a lookup by full name through the data service.
		/// </summary>
		public override BrametraWellKnownFolderName? WellKnownFolderName
		{
			get
			{
				if (propertyBag_.Contains(BrametraFolderSchema.WellKnownFolderName))
				{
					return (BrametraWellKnownFolderName?)propertyBag_[BrametraFolderSchema.WellKnownFolderName];
				}

				if (folderId_.WellknownFolderName == null)
				{
					return ((ImapDataService) DataService).GetWellknownNameForFullName(folderId_.FullName);
				}

				return folderId_.WellknownFolderName;
			}
		}

		#endregion

		#region implemented abstract members of BrametraPropertyBag

		public override object this[BrametraPropertyDefinition propertyDefinition]
		{
			get { return propertyBag_[propertyDefinition]; }
		}

		#endregion

		internal void SetProperty(BrametraPropertyDefinition propertyDefinition, object value)
		{
			propertyBag_[propertyDefinition] = value;
		}

		internal void SetPropertyBag(BrametraPropertyBag pb)
		{
			// Replaces the whole bag, including any WellKnownFolderName set from flags.
			propertyBag_ = pb;
		}

		#region implemented abstract members of BrametraFolder

		public override void Delete(BrametraDeleteMode deleteMode)
		{
			if (IsInternalFolder)
			{
				// Can't delete because it's an internal folder, so simply empty the folder.
				Empty(deleteMode, true);
			}
			else
			{
				DataService.DeleteFolder(Id, deleteMode);
			}
		}

		public override void Empty(BrametraDeleteMode deleteMode, bool deleteSubFolders)
		{
			// Subfolders are always emptied too, whatever deleteSubFolders says.
			DataService.EmptyFolder(Id, deleteMode, true);
		}

		public override BrametraFolder Copy(BrametraFolderId destinationFolderId)
		{
			throw new NotImplementedException();
		}

		public override BrametraFolder Move(BrametraFolderId destinationFolderId)
		{
			throw new NotImplementedException();
		}

		#endregion
	}   
}
