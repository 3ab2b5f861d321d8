namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Which of the contact's addresses is the postal one.
    /// </summary>
    public enum BrametraPhysicalAddressIndex
    {
        None,
        Home,
        Business,
        Other
    }
}
