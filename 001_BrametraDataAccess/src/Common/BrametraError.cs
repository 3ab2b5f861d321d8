namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Error codes carried by BrametraException; the name is sent to the front end.
    /// </summary>
    public enum BrametraError
    {
        AccessDenied,
        ErrorCannotConnectToExchangeOnlinePowerShell,
        ErrorExistentMailbox,
        ErrorLoginDoesNotHaveExchangeAdminPrivileges,
        ErrorNonExistentMailbox
    }
}
