namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// An e-mail message. The recipient lists are read-only: change their contents.
    /// </summary>
    interface IBrametraEmailMessage : IBrametraItem
    {
        /// <summary>
        /// Get-only: callers add and remove addresses on the collection itself. The collection
        /// object cannot be replaced.
        /// </summary>
        BrametraEmailAddressCollection ToRecipients { get; }
        BrametraEmailAddressCollection BccRecipients { get; }
        BrametraEmailAddressCollection CcRecipients { get; }
        /// <summary>
        /// Raw bytes, read as null when absent.
        /// </summary>
        byte[] ConversationIndex { get; set; }
        string ConversationTopic { get; set; }
        BrametraEmailAddress From { get; set; }
        string InternetMessageId { get; set; }
        string References { get; set; }
        BrametraEmailAddress Sender { get; set; }
        BrametraEmailAddress ReceivedBy { get; set; }
        BrametraEmailAddress ReceivedRepresenting { get; set; }
    }
}
