using System;
using System.Linq;
using Brametra.DataAccess.Common;


namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Base for meeting requests, responses and cancellations; adds only the Where property on top
    /// of the email message wrapper.
    /// </summary>
    internal class EwsMeetingMessage : EwsEmailMessage, IBrametraMeetingMessage
    {
        /// <summary>
        /// Returns null when the property bag holds no Where value rather than throwing.
        /// </summary>
        public string Where
        {
            get
            {
                if (this.PropertyBag.Contains(BrametraMeetingMessageSchema.Where))
                {
                    return (string)this.PropertyBag[BrametraMeetingMessageSchema.Where];
                }

                return null;
            }
            set
            {
                this.PropertyBag[BrametraMeetingMessageSchema.Where] = value;
            }
        }

        public EwsMeetingMessage(EwsDataService dataService)
            : base(dataService)
        {
        }
        
        public EwsMeetingMessage(EwsDataService dataService, Microsoft.Exchange.WebServices.Data.EmailMessage meetingMessage)
            : base(dataService, meetingMessage)
        {
        }
    }

}
