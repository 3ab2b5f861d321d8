namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Response of an attendee to a meeting.
    /// </summary>
    public enum BrametraMeetingResponseType
    {
        Unknown,
        Organizer,
        Tentative,
        Accept,
        Decline,
        NoResponseReceived
    }
}
