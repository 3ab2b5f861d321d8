/*
 * Wraps an Exchange Web Services email message as a Brametra email message, keeping every value in
 * the property bag it shares with EwsItem. The getters for the three recipient collections create
 * an empty collection in the bag on first read. The other getters return null when their key is
 * missing. One constructor starts a new message. The other copies an EWS EmailMessage through the
 * base class and then scans its extended properties to build the received-by and
 * received-representing addresses, storing each one only if it gathered any data.
 */
using System;
using System.Linq;

using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    internal class EwsEmailMessage : EwsItem, IBrametraEmailMessage
    {
        /// <summary>
        /// If the bag has no entry, the getter stores a new empty collection before returning it.
        /// The value returned is the stored entry, so recipients added through it are the ones kept
        /// in the bag.
        /// </summary>
        public BrametraEmailAddressCollection ToRecipients
        {
            get
            {
                if (!this.PropertyBag.Contains(BrametraEmailMessageSchema.ToRecipients))
                {
                    this.PropertyBag[BrametraEmailMessageSchema.ToRecipients] = new BrametraEmailAddressCollection();
                }

                return (BrametraEmailAddressCollection)this.PropertyBag[BrametraEmailMessageSchema.ToRecipients];
            }
        }

        /// <summary>
        /// Created lazily on first read, the same way as ToRecipients.
        /// </summary>
        public BrametraEmailAddressCollection BccRecipients
        {
            get
            {
                if (!this.PropertyBag.Contains(BrametraEmailMessageSchema.BccRecipients))
                {
                    this.PropertyBag[BrametraEmailMessageSchema.BccRecipients] = new BrametraEmailAddressCollection();
                }

                return (BrametraEmailAddressCollection)this.PropertyBag[BrametraEmailMessageSchema.BccRecipients];
            }
        }

        /// <summary>
        /// Created lazily on first read, the same way as ToRecipients.
        /// </summary>
        public BrametraEmailAddressCollection CcRecipients
        {
            get
            {
                if (!this.PropertyBag.Contains(BrametraEmailMessageSchema.CcRecipients))
                {
                    this.PropertyBag[BrametraEmailMessageSchema.CcRecipients] = new BrametraEmailAddressCollection();
                }

                return (BrametraEmailAddressCollection)this.PropertyBag[BrametraEmailMessageSchema.CcRecipients];
            }
        }

        /// <summary>
        /// The bytes are kept wrapped in a BrametraBinaryProperty, and the getter unwraps them.
        /// Because the setter always stores a wrapper, even when given null, the key exists after
        /// any assignment and the getter then returns whatever the wrapper's Binary holds.
        /// </summary>
        public byte[] ConversationIndex
        {
            get
            {
                if (this.PropertyBag.Contains(BrametraEmailMessageSchema.ConversationIndex))
                {
                    return ((BrametraBinaryProperty)this.PropertyBag[BrametraEmailMessageSchema.ConversationIndex]).Binary;
                }

                return null;
            }

            set
            {
                this.PropertyBag[BrametraEmailMessageSchema.ConversationIndex] = new BrametraBinaryProperty(value);
            }
        }

        /// <summary>
        /// A missing key gives null instead of an indexer lookup. The explicit cast throws
        /// InvalidCastException if something other than a string was stored under this key.
        /// </summary>
        public string ConversationTopic
        {
            get
            {
                if (!this.PropertyBag.Contains(BrametraEmailMessageSchema.ConversationTopic))
                {
                    return null;
                }

                return (string)this.PropertyBag[BrametraEmailMessageSchema.ConversationTopic];
            }

            set
            {
                this.PropertyBag[BrametraEmailMessageSchema.ConversationTopic] = value;
            }
        }

        /// <summary>
        /// Returns null when absent. Any non-null entry must be a BrametraEmailAddress or the cast
        /// throws.
        /// </summary>
        public BrametraEmailAddress From
        {
            get
            {
                if (!this.PropertyBag.Contains(BrametraEmailMessageSchema.From))
                {
                    return null;
                }

                return (BrametraEmailAddress)this.PropertyBag[BrametraEmailMessageSchema.From];
            }

            set
            {
                this.PropertyBag[BrametraEmailMessageSchema.From] = value;
            }
        }

        public string InternetMessageId
        {
            get
            {
                if (!this.PropertyBag.Contains(BrametraEmailMessageSchema.InternetMessageId))
                {
                    return null;
                }

                return (string)this.PropertyBag[BrametraEmailMessageSchema.InternetMessageId];
            }

            set
            {
                this.PropertyBag[BrametraEmailMessageSchema.InternetMessageId] = value;
            }
        }

        /// <summary>
        /// Stored and returned as one string, exactly as given to the setter.
        /// </summary>
        public string References
        {
            get
            {
                if (!this.PropertyBag.Contains(BrametraEmailMessageSchema.References))
                {
                    return null;
                }

                return (string)this.PropertyBag[BrametraEmailMessageSchema.References];
            }

            set
            {
                this.PropertyBag[BrametraEmailMessageSchema.References] = value;
            }
        }

        public BrametraEmailAddress Sender
        {
            get
            {
                if (!this.PropertyBag.Contains(BrametraEmailMessageSchema.Sender))
                {
                    return null;
                }

                return (BrametraEmailAddress)this.PropertyBag[BrametraEmailMessageSchema.Sender];
            }

            set
            {
                this.PropertyBag[BrametraEmailMessageSchema.Sender] = value;
            }
        }

        /// <summary>
        /// For wrapped messages this entry exists only when the EWS constructor found received-by
        /// data. Otherwise it exists only after the setter is called.
        /// </summary>
        public BrametraEmailAddress ReceivedBy
        {
            get
            {
                if (!this.PropertyBag.Contains(BrametraEmailMessageSchema.ReceivedBy))
                {
                    return null;
                }

                return (BrametraEmailAddress)this.PropertyBag[BrametraEmailMessageSchema.ReceivedBy];
            }

            set
            {
                this.PropertyBag[BrametraEmailMessageSchema.ReceivedBy] = value;
            }
        }

        /// <summary>
        /// Built in the constructor below from the PR_SENT_REPRESENTING_* members, which carry the
        /// received-representing tags.
        /// </summary>
        public BrametraEmailAddress ReceivedRepresenting
        {
            get
            {
                if (!this.PropertyBag.Contains(BrametraEmailMessageSchema.ReceivedRepresenting))
                {
                    return null;
                }

                return (BrametraEmailAddress)this.PropertyBag[BrametraEmailMessageSchema.ReceivedRepresenting];
            }

            set
            {
                this.PropertyBag[BrametraEmailMessageSchema.ReceivedRepresenting] = value;
            }
        }

        /// <summary>
        /// For a message created here rather than read from the server. The item class is fixed to
        /// "IPM.Note".
        /// </summary>
        public EwsEmailMessage(EwsDataService dataService)
            : base(dataService)
        {
            this.ItemClass = "IPM.Note";

        }

        /// <summary>
        /// The base constructor takes the EWS item first. After that, only the received-by and
        /// received-representing addresses are rebuilt here, from numeric-tag extended properties.
        /// </summary>
        public EwsEmailMessage(EwsDataService dataService, Microsoft.Exchange.WebServices.Data.EmailMessage email)
            : base(dataService, email)
        {
            // Both addresses start blank and are filled field by field as matching tags turn up in
            // the loop.
            BrametraEmailAddress receivedBy = new BrametraEmailAddress();
            BrametraEmailAddress receivedRepresenting = new BrametraEmailAddress();

            foreach (Microsoft.Exchange.WebServices.Data.ExtendedProperty extProp in email.ExtendedProperties)
            {
                // Extended properties defined by name or property set have no numeric Tag. They
                // are skipped, so the cast to MessageConstants sees only tagged ones.
                if (extProp.PropertyDefinition.Tag != null)
                {
                    switch ((MessageConstants)extProp.PropertyDefinition.Tag)
                    {
                        // Order in the collection matters: a later tag overwrites fields set by an
                        // earlier one. For example, an EMAIL_ADDRESS string with ADDRTYPE "EX"
                        // followed by the SMTP_ADDRESS tag ends as the SMTP address with type
                        // "SMTP". In the reverse order the plain address and type win.
                        case MessageConstants.PR_SENT_REPRESENTING_EMAIL_ADDRESS:
                            receivedRepresenting.Address = (string)extProp.Value;
                            break;
                        case MessageConstants.PR_SENT_REPRESENTING_ADDRTYPE:
                            receivedRepresenting.RoutingType = (string)extProp.Value;
                            break;
                        case MessageConstants.PR_SENT_REPRESENTING_NAME:
                            receivedRepresenting.Name = (string)extProp.Value;
                            break;
                        // The SMTP variant sets both Address and RoutingType, replacing any values
                        // from the EMAIL_ADDRESS and ADDRTYPE cases.
                        case MessageConstants.PR_SENT_REPRESENTING_SMTP_ADDRESS:
                            receivedRepresenting.Address = (string)extProp.Value;
                            receivedRepresenting.RoutingType = "SMTP";
                            break;
                        case MessageConstants.PR_RECEIVED_BY_EMAIL_ADDRESS:
                            receivedBy.Address = (string)extProp.Value;
                            break;
                        case MessageConstants.PR_RECEIVED_BY_ADDRTYPE:
                            receivedBy.RoutingType = (string)extProp.Value;
                            break;
                        case MessageConstants.PR_RECEIVED_BY_NAME:
                            receivedBy.Name = (string)extProp.Value;
                            break;
                        // The same overwrite rule as the representing SMTP case applies to the
                        // received-by address.
                        case MessageConstants.PR_RECEIVED_BY_SMTP_ADDRESS:
                            receivedBy.Address = (string)extProp.Value;
                            receivedBy.RoutingType = "SMTP";
                            break;
                        // All other tags are ignored here.
                        default:
                            break;
                    }
                }
            }

            // A blank address is never stored, so ReceivedRepresenting reads as null instead of an
            // empty object when no matching tags were present.
            if (!receivedRepresenting.IsEmpty())
            {
                this.PropertyBag[BrametraEmailMessageSchema.ReceivedRepresenting] = receivedRepresenting;
            }

            // The same rule for ReceivedBy: an address is stored only if at least one received-by
            // tag filled a field.
            if (!receivedBy.IsEmpty())
            {
                this.PropertyBag[BrametraEmailMessageSchema.ReceivedBy] = receivedBy;
            }
        }
    }
}
