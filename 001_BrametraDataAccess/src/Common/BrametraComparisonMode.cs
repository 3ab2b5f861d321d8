namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// How a substring filter compares text.
    /// </summary>
    public enum BrametraComparisonMode
    {
        Exact,
        IgnoreCase,
        IgnoreNonSpacingCharacters,
        IgnoreCaseAndNonSpacingCharacters
    }
}
