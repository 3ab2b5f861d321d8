namespace Brametra.BusinessLogic
{
    /// <summary>
    /// Sections of the settings file; AppSettings maps each to its section name.
    /// </summary>
    public enum AppPropertySection
    {
        Common,
        EWS,
        EWSNormalMode,
        EWSSlowMode,
        EWSCalendarNormalMode,
        EWSCalendarSlowMode,
        IMAP
    }
}
