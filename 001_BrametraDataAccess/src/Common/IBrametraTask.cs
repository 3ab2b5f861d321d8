namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Nullable members may be unset, so null means no value rather than zero or false.
    /// </summary>
    public interface IBrametraTask : IBrametraItem
    {
        int? ActualWork { get; set; }
        /// <summary>
        /// Read-only: change the list's contents, since the list itself cannot be replaced.
        /// </summary>
        BrametraStringList Companies { get; }
        string BillingInformation { get; set; }
        int ChangeCount { get; set; }
        BrametraTaskMode? TaskMode { get; set; }
        bool IsRecurring { get;  set; }
        bool? IsTeamTask { get; set; }
        string Mileage { get; set; }
        /// <summary>
        /// Holds the owner as text, unlike the service object held by owned items.
        /// </summary>
        string Owner { get; set; }
        int? TotalWork { get; set; }
        BrametraRecurrencePattern TaskRecurrence { get; set; }
    }
}
