namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Icon shown for a message (PidTagIconIndex).
    /// </summary>
    public enum BrametraIconIndex
    {
        NewMail = -1,
        Post = 0,
        Other = 1,
        ReadMail = 0x100,
        UnreadMail = 0x101,
        SubmittedMail = 0x102,
        UnsentMail = 0x103,
        ReceiptMail = 0x104,
        RepliedMail = 0x105,
        ForwardedMail = 0x106
    }
}
