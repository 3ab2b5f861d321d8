namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A contact group (distribution list).
    /// </summary>
    interface IBrametraContactGroup : IBrametraItem
    {
        string DisplayName { get; set; }
        string FileUnder { get; }
        BrametraOneOffMembers OneOffMembers { get; set; }
    }
}
