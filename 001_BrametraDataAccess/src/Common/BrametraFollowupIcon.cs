namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Colour of the follow-up flag (PidTagFollowupIcon).
    /// </summary>
    public enum BrametraFollowupIcon
    {
        None = 0,
        Purple = 1,
        Orange = 2,
        Green = 3,
        Yellow = 4,
        Blue = 5,
        Red = 6
    }
}
