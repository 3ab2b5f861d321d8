namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// How items and folders are deleted. The value is passed as is to the native PST library; the
    /// numbers follow the EWS delete modes, MoveToHistoricalItems is the layer's own mode.
    /// </summary>
    public enum BrametraDeleteMode
    {
        HardDelete = 0,
        MoveToDeletedItems = 2,
        MoveToHistoricalItems = 3
    }
}
