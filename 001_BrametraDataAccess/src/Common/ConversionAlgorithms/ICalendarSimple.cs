namespace Brametra.DataAccess.Common.ConversionAlgorithms
{
    /// <summary>
    /// Converts one item into iCalendar text.
    /// </summary>
    interface ICalendarSimple
    {
        string Convert();
    }
}
