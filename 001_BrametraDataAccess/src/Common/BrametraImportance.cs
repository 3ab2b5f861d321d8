namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Importance of an item (PidTagImportance); the number is written as is to iCalendar.
    /// </summary>
    public enum BrametraImportance
    {
        Low = 0,
        Normal = 1,
        High = 2
    }
}
