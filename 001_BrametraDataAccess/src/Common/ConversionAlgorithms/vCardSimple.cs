namespace Brametra.DataAccess.Common.ConversionAlgorithms
{
    /// <summary>
    /// Converts one item into vCard text.
    /// </summary>
    interface vCardSimple
    {
        string Convert();
    }
}
