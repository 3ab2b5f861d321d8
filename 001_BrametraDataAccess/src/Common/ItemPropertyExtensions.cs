/*
 * Takes the upper 16 bits of an ItemProperty value as its tag.
 */
namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Itemproperty extension.
    /// </summary>
    internal static class ItemPropertyExtensions
    {
        public static int Tag(this ItemProperty itemProperty)
        {
            // The unsigned cast keeps the shift logical, so 0x80010000 gives 0x8001.
            return (int)(((uint)itemProperty) >> 16);
        }
    }

}
