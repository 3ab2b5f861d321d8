namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Colour of a sticky note (PidLidNoteColor).
    /// </summary>
    public enum BrametraStickyNoteColor
    {
        Blue = 0,
        Green = 1,
        Pink = 2,
        Yellow = 3,
        White = 4
    }
}
