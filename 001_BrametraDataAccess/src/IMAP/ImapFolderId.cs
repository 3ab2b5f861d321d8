using System;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.IMAP
{
	/// <summary>
	/// Equality and hashing use only the full name, so two ids for the same mailbox path match even
	/// if only one records a well-known name.
	/// </summary>
	internal class ImapFolderId : BrametraFolderId
	{
		private string fullName_;

		public string FullName
		{
			get
			{
				if (fullName_ != null)
				{
					return fullName_;
				}

				// The message-folder root maps to the empty name and Inbox to "Inbox" only when no
				// name was given; other well-known names with no stored name give null.
				if (WellknownFolderName == BrametraWellKnownFolderName.MsgFolderRoot)
				{
					return "";
				}

				if (WellknownFolderName == BrametraWellKnownFolderName.Inbox)
				{
					return "Inbox";
				}

				return null;
			}
		}

		#region Construction

		internal ImapFolderId(ImapDataService dataService, string fullName):base(dataService)
		{
			// "INBOX" is matched case-insensitively and marked as the Inbox, as IMAP treats that
			// name specially; fullName must not be null or ToUpper throws.
			if (fullName.ToUpper() == "INBOX")
			{
				wellknownFolderName_ = BrametraWellKnownFolderName.Inbox;
			}
			fullName_ = fullName;
		}

		public ImapFolderId(ImapDataService dataService, BrametraWellKnownFolderName folderName): base(dataService, folderName)
		{
			fullName_ = dataService.GetFullNameForWellknownName(folderName);
		}

		public ImapFolderId(ImapDataService dataService, BrametraWellKnownFolderName folderName, string fullName): base(dataService, folderName)
		{
			fullName_ = fullName;
		}

		#endregion

		#region object overrides

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			ImapFolderId folderId = obj as ImapFolderId;
			if (folderId == null)
			{
				return false;
			}

			// An id without a full name equals only itself, while GetHashCode falls back to the
			// base hash.
			return fullName_ != null && fullName_.Equals(folderId.FullName);
		}

		public override int GetHashCode()
		{
			if (fullName_ != null)
			{
				return fullName_.GetHashCode();
			}

			return base.GetHashCode();
		}

		#endregion
	}
}
