namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A sticky note is treated as an email message that also carries its colour, size and
    /// position.
    /// </summary>
    interface IBrametraStickyNote : IBrametraEmailMessage
    {
        BrametraStickyNoteColor NoteColor { get; set; }
        int NoteWidth { get; set; }
        int NoteHeight { get; set; }
        int NoteX { get; set; }
        int NoteY { get; set; }
    }
}
