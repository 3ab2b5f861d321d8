namespace Brametra.DataAccess.Common
{
  /// <Summary>
  /// The abstract base class for all Store providers.
  /// Store providers community with various channels through which
  /// one can read/write mail & related actions over that channel.
  /// For example end user Outlook, Exchange Server, Exchange Online etc.
  /// </Summary>
  public abstract class BrametraMailbox : BrametraServiceObject
  {
    /// <summary>
    /// (abstract) The mailbox Id.
    /// </summary>
    public abstract BrametraMailboxId Id { get; }

    /// <summary>
    /// (abstract) The name of the mailbox owner.
    /// </summary>
    public abstract string Name { get; }

    /// <summary>
    /// (abstract) The SMTP address of the mailbox owner.
    /// </summary>
    public abstract string SmtpAddress { get; }

    /// <summary>
    /// (abstract) The RecipientType used by the owner of this mailbox.
    /// </summary>
    public abstract string RecipientType { get; }

        /// <summary>
        /// (abstract) The UserGuid returns the identifier used by the EWS Impersonation feature and of Exchange user.
        /// </summary>
    public abstract string UserGuid { get; }

    /// <summary>
    /// (abstract) Gets the root folder for this BrametraMailbox.
    /// </summary>
    /// <returns>The root folder.</returns>
    public abstract BrametraFolder GetRootFolder();

    /// <summary>
    /// Gets the root of all public mailbox folders.
    /// </summary>
    /// <returns>Returns the root of all public mailbox folders.</returns>
    public abstract BrametraFolder GetPublicFoldersRoot();

    /// <summary>
    /// BrametraMailbox is the base class of all mailbox BrametraObject.
    /// </summary>
    /// <param name="service"></param>
    protected BrametraMailbox(BrametraDataService service)
      : base(service)
    {
    }

  }
}
