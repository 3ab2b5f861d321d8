namespace Brametra.DataAccess.Common
{
  /// <summary>
  /// Shallow and Deep select whether a folder search stays at one level or recurses.
  /// </summary>
  public enum SearchFolderTraversal
  {
    Shallow,
    Deep
  }

  /// <summary>
  /// Undefined is 0, so it is the default value of an uninitialized field of this type.
  /// </summary>
  public enum MailboxResultStatus
  {
    Undefined,
    Info,
    Warning,
    Error
  }
}
