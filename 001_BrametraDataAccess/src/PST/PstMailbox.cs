using System;

namespace Brametra.DataAccess.PST
{
	using Brametra.DataAccess.Common;

	/// <summary>
	/// Provides the ability to access and work with mailboxes. 
	/// </summary>
	internal class PstMailbox : BrametraMailbox
	{
		private string name;

		/// <summary>
		/// Gets the identifier for the mailbox.
		/// </summary>
		public override BrametraMailboxId Id
		{
			// A new id is created on every read, so two reads never return the same instance.
			get { return new PstMailboxId(); }
		}

		/// <summary>
		/// Gets the display name of the mailbox.
		/// </summary>
		public override string Name
		{
			get { return name; }
		}

		/// <summary>
		/// SMTP address Not implemented for PST.
		/// </summary>
		public override string SmtpAddress
		{
			get { throw new NotImplementedException("SmtpAddress"); }
		}

		/// <summary>
		/// RecipientType
		/// </summary>
		public override string RecipientType
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>
		/// UserGuid
		/// </summary>
		public override string UserGuid
		{
			get { throw new NotImplementedException(); }
		}


		/// <summary>
		/// Retrieves the root-level folder of the mailbox.
		/// </summary>
		/// <returns>A BrametraFolder representing the root-level folder of the email accessed.</returns>
		public override BrametraFolder GetRootFolder()
		{
			// The root is addressed by the well-known MsgFolderRoot name, with its folder class
			// set to empty.
			return new PstFolder(DataService, new PstFolderId(DataService, BrametraWellKnownFolderName.MsgFolderRoot)) {FolderClass = ""};
		}

		/// <summary>
		/// Geht alle public folders durch
		/// </summary>
		/// <returns></returns>
		public override BrametraFolder GetPublicFoldersRoot()
		{
			// A PST file has no public folder tree here; callers must handle null.
			return null;
		}


		public PstMailbox(PstDataService service, string name)
			: base(service)
		{
			this.name = name;
		}
	}

}
