namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Kind of change of a property. Imported with "using static" only; no member is used yet.
    /// </summary>
    public enum PropertyChangedEventType
    {
    }
}
