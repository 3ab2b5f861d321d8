namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// How the filters of a search filter collection are combined.
    /// </summary>
    public enum BrametraLogicalOperator
    {
        And,
        Or
    }
}
