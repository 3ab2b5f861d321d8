namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Turns an item into the text a file-based data service stores.
    /// </summary>
    interface IBrametraItemToStringConverter
    {
        string Convert(BrametraItem item);
    }
}
