using System;
using BrametraDataAccess = Brametra.DataAccess.Common;


namespace Brametra.DataAccess.IMAP
{
/// <summary>
/// IMAP-backed mailbox; holds the name, SMTP address and password given at construction and never
/// changes them.
/// </summary>
internal class ImapMailbox: BrametraDataAccess.BrametraMailbox
{
    private string _name;
    private string _smtpAddress;
    private string _password;

    /// <summary>
    /// A fresh, empty id is returned on every read, so two reads never yield the same instance.
    /// </summary>
    public override BrametraDataAccess.BrametraMailboxId Id { get { return new ImapMailboxId(); }} 
    /// <summary>
    /// Falls back to the SMTP address when no display name was given, so Name is empty only if both
    /// are.
    /// </summary>
    public override string Name { get { return String.IsNullOrEmpty(_name) ? SmtpAddress : _name; }}
    public override string SmtpAddress { get { return _smtpAddress; }}
    public string Password { get { return _password; }}
    public override string RecipientType { get { return "UserMailbox"; }}
    public override string UserGuid { get { return ""; }}


    /// <summary>
    /// Builds a new root folder object on each call; the cast requires DataService to be an
    /// ImapDataService.
    /// </summary>
    public override BrametraDataAccess.BrametraFolder GetRootFolder()
    {
        var folderId = new ImapFolderId(((ImapDataService) DataService), BrametraDataAccess.BrametraWellKnownFolderName.MsgFolderRoot);
        ImapFolder rootFolder = new ImapFolder(DataService, folderId, "") {FolderClass = ""};
        return rootFolder;
    }

    /// <summary>
    /// IMAP has no public folder tree here, so callers must handle null.
    /// </summary>
    public override BrametraDataAccess.BrametraFolder GetPublicFoldersRoot()
    {
        return null;
    }


    public ImapMailbox(ImapDataService dataService, string name, string smtpAddress = "", string password = ""): base(dataService)
    {
        _name = name;
        _smtpAddress = smtpAddress;
        _password = password;
    }
}
}
