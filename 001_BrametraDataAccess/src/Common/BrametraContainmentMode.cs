namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Where a substring filter looks for its value.
    /// </summary>
    public enum BrametraContainmentMode
    {
        FullString,
        Prefixed,
        Substring,
        PrefixOnWords,
        ExactPhrase
    }
}
