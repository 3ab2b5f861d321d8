namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The members every item has, whatever its kind; BrametraItem implements them.
    /// </summary>
    public interface IBrametraItem
    {
        BrametraMessageBody Body { get; set; }
        string Subject { get; set; }
        BrametraImportance? Importance { get; set; }
        BrametraSensitivity? Sensitivity { get; set; }
        bool? IsReminderSet { get; set; }
        int? ReminderMinutesBeforeStart { get; set; }
    }
}
