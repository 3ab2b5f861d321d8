using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// 16-bit MAPI property ids (the high word of the tag, as ItemPropertyExtensions.Tag() gives)
    /// of the tagged properties that EwsItem and EwsEmailMessage read apart from the property bag.
    /// Each value is taken from the tag EwsDataService puts into the property set, so a returned
    /// ExtendedPropertyDefinition.Tag casts to the matching member. The SENT_REPRESENTING members
    /// fill the received-representing address, so they carry the received-representing ids that
    /// are requested.
    /// </summary>
    internal enum MessageConstants
    {
        PR_RECEIVED_BY_NAME = (int)((uint)ItemProperty.PidTagReceivedByName >> 16),
        PR_RECEIVED_BY_ADDRTYPE = (int)((uint)ItemProperty.PidTagReceivedByAddressType >> 16),
        PR_RECEIVED_BY_EMAIL_ADDRESS = (int)((uint)ItemProperty.PidTagReceivedByEmailAddress >> 16),
        PR_RECEIVED_BY_SMTP_ADDRESS = (int)((uint)ItemProperty.PidTagReceivedBySmtpAddress >> 16),
        PR_SENT_REPRESENTING_NAME = (int)((uint)ItemProperty.PidTagReceivedRepresentingName >> 16),
        PR_SENT_REPRESENTING_ADDRTYPE = (int)((uint)ItemProperty.PidTagReceivedRepresentingAddressType >> 16),
        PR_SENT_REPRESENTING_EMAIL_ADDRESS = (int)((uint)ItemProperty.PidTagReceivedRepresentingEmailAddress >> 16),
        PR_SENT_REPRESENTING_SMTP_ADDRESS = (int)((uint)ItemProperty.PidTagReceivedRepresentingSmtpAddress >> 16),
        PR_RTF_IN_SYNC = (int)((uint)ItemProperty.PidTagRtfInSync >> 16),
        PR_BODY = (int)((uint)ItemProperty.PidTagBody >> 16),
        PR_RTF_COMPRESSED = (int)((uint)ItemProperty.PidTagRtfCompressed >> 16),
        PR_BODY_HTML = (int)((uint)ItemProperty.PidTagHtml >> 16),
        PR_NATIVE_BODY = (int)((uint)ItemProperty.PidTagNativeBody >> 16),
        PR_INTERNET_CPID = (int)((uint)ItemProperty.PidTagInternetCodepage >> 16),
    }
}
