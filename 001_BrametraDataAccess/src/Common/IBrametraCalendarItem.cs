namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A calendar item whose recurrence has modified and deleted occurrences.
    /// </summary>
    interface IBrametraCalendarItem
    {
        BrametraOccurrenceInfoCollection ModifiedOccurrences { get; }
        BrametraDeletedOccurrenceInfoCollection DeletedOccurrences { get; }
    }
}
