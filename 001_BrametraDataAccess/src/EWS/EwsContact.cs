using Brametra.DataAccess.Common;
using Microsoft.Exchange.WebServices.Data;
using System;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// EWS implementation of BrametraContact
    /// </summary>
    internal class EwsContact : EwsItem, IBrametraContact
    {
        /// <summary>
        /// Gets or sets the File Under property.
        /// </summary>
        public string FileUnder
        {
            get
            {
                // Every getter in this class checks Contains first, so a property that was never
                // loaded or set reads as null (or its default) instead of going through the
                // indexer.
                if(this.PropertyBag.Contains(BrametraContactSchema.FileUnder))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.FileUnder];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Setters write straight into the bag with no validation, so null and empty
                // strings are stored as given.
                this.PropertyBag[BrametraContactSchema.FileUnder] = value;
            }
        }

        /// <summary>
        /// Gets or sets the File Under ID property.
        /// </summary>
        public BrametraFileUnderId FileUnderId
        {
            get
            {
                // An absent File Under ID reads as BrametraFileUnderId.None rather than null, so
                // callers cannot tell "unset" apart from an explicit None.
                if(this.PropertyBag.Contains(BrametraContactSchema.FileUnderId))
                {
                    return (BrametraFileUnderId)this.PropertyBag[BrametraContactSchema.FileUnderId];
                }
                else
                {
                    return BrametraFileUnderId.None;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.FileUnderId] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Display Name Prefix property.
        /// </summary>
        public string DisplayNamePrefix
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.DisplayNamePrefix))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.DisplayNamePrefix];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.DisplayNamePrefix] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Display Name property.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.DisplayName))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.DisplayName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.DisplayName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Given Name property.
        /// </summary>
        public string GivenName
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.GivenName))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.GivenName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.GivenName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Initials property.
        /// </summary>
        public string Initials
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Initials))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Initials];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Initials] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Middle Name property.
        /// </summary>
        public string MiddleName
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.MiddleName))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.MiddleName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.MiddleName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Nickname property.
        /// </summary>
        public string NickName
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.NickName))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.NickName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.NickName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Company Name property.
        /// </summary>
        public string CompanyName
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.CompanyName))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.CompanyName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.CompanyName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Email 1 Display Name property.
        /// </summary>
        public string Email1DisplayName
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email1DisplayName))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Email1DisplayName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Email1DisplayName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Email 1 Address Type property.
        /// </summary>
        public string Email1AddressType
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email1AddressType))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Email1AddressType];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Email1AddressType] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Email 1 Email Address property.
        /// </summary>
        public string Email1EmailAddress
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email1EmailAddress))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Email1EmailAddress];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Email1EmailAddress] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Email 1 Original Display Name property.
        /// </summary>
        public string Email1OriginalDisplayName
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email1OriginalDisplayName))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Email1OriginalDisplayName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Email1OriginalDisplayName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Email 1 Original Entry Id property.
        /// </summary>
        public byte[] Email1OriginalEntryId
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email1OriginalEntryId))
                {
                    // Entry IDs are kept in the bag wrapped in BrametraBinaryProperty. The getter
                    // unwraps it and the setter wraps value, including when value is null.
                    return ((BrametraBinaryProperty)this.PropertyBag[BrametraContactSchema.Email1OriginalEntryId]).Binary;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Always store the wrapper, never a raw byte[], because the getter casts the
                // stored value to BrametraBinaryProperty.
                this.PropertyBag[BrametraContactSchema.Email1OriginalEntryId] = new BrametraBinaryProperty(value);
            }
        }

        /// <summary>
        /// Gets or sets the Email 2 Display Name property.
        /// </summary>
        public string Email2DisplayName
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email2DisplayName))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Email2DisplayName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Email2DisplayName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Email 2 Address Type property.
        /// </summary>
        public string Email2AddressType
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email2AddressType))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Email2AddressType];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Email2AddressType] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Email 2 Email Address property.
        /// </summary>
        public string Email2EmailAddress
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email2EmailAddress))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Email2EmailAddress];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Email2EmailAddress] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Email 2 Original Display Name property.
        /// </summary>
        public string Email2OriginalDisplayName
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email2OriginalDisplayName))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Email2OriginalDisplayName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Email2OriginalDisplayName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Email 2 Original Entry Id property.
        /// </summary>
        public byte[] Email2OriginalEntryId
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email2OriginalEntryId))
                {
                    // Stored wrapped in BrametraBinaryProperty, as for Email1OriginalEntryId, and
                    // unwrapped here.
                    return ((BrametraBinaryProperty)this.PropertyBag[BrametraContactSchema.Email2OriginalEntryId]).Binary;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Must stay wrapped to match the cast in the getter.
                this.PropertyBag[BrametraContactSchema.Email2OriginalEntryId] = new BrametraBinaryProperty(value);
            }
        }

        /// <summary>
        /// Gets or sets the Email 3 Display Name property.
        /// </summary>
        public string Email3DisplayName
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email3DisplayName))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Email3DisplayName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Email3DisplayName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Email 3 Address Type property.
        /// </summary>
        public string Email3AddressType
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email3AddressType))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Email3AddressType];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Email3AddressType] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Email 3 Email Address property.
        /// </summary>
        public string Email3EmailAddress
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email3EmailAddress))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Email3EmailAddress];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Email3EmailAddress] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Email 3 Original Display Name property.
        /// </summary>
        public string Email3OriginalDisplayName
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email3OriginalDisplayName))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Email3OriginalDisplayName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Email3OriginalDisplayName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Email 3 Original Entry Id property.
        /// </summary>
        public byte[] Email3OriginalEntryId
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Email3OriginalEntryId))
                {
                    // Stored wrapped in BrametraBinaryProperty, as for the other e-mail entry IDs.
                    return ((BrametraBinaryProperty)this.PropertyBag[BrametraContactSchema.Email3OriginalEntryId]).Binary;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Must stay wrapped to match the cast in the getter.
                this.PropertyBag[BrametraContactSchema.Email3OriginalEntryId] = new BrametraBinaryProperty(value);
            }
        }

        /// <summary>
        /// Gets or sets the Assistant Name property.
        /// </summary>
        public string AssistantName
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.AssistantName))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.AssistantName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.AssistantName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Birthday property.
        /// </summary>
        public DateTime? Birthday
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Birthday))
                {
                    // The bag holds a plain DateTime, which is unboxed here and widened to
                    // DateTime?. An absent value reads as null.
                    return (DateTime)this.PropertyBag[BrametraContactSchema.Birthday];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Birthday] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Business Home Page property.
        /// </summary>
        public string BusinessHomePage
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.BusinessHomePage))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.BusinessHomePage];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.BusinessHomePage] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Children property.
        /// </summary>
        public BrametraStringList Children
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Children))
                {
                    // The stored list object is returned as is, and an absent property reads as
                    // null rather than as an empty list.
                    return (BrametraStringList)this.PropertyBag[BrametraContactSchema.Children];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Stores the list object that is passed in, so a null value is written into the
                // bag as null.
                this.PropertyBag[BrametraContactSchema.Children] = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the Companies property.
        /// </summary>
        public BrametraStringList Companies
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Companies))
                {
                    // The stored list object is returned as is, and an absent property reads as
                    // null rather than as an empty list.
                    return (BrametraStringList)this.PropertyBag[BrametraContactSchema.Companies];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Companies] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Department property.
        /// </summary>
        public string Department
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Department))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Department];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Department] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Generation property.
        /// </summary>
        public string Generation
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Generation))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Generation];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Generation] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Instant Messaging Address property.
        /// </summary>
        public string InstantMessagingAddress
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.InstantMessagingAddress))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.InstantMessagingAddress];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.InstantMessagingAddress] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Job Title property.
        /// </summary>
        public string JobTitle
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.JobTitle))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.JobTitle];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.JobTitle] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Manager property.
        /// </summary>
        public string Manager
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Manager))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Manager];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Manager] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Mileage property.
        /// </summary>
        public string Mileage
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Mileage))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Mileage];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Mileage] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Office Location property.
        /// </summary>
        public string OfficeLocation
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.OfficeLocation))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.OfficeLocation];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.OfficeLocation] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Postal Address Index property.
        /// </summary>
        public BrametraPhysicalAddressIndex? PostalAddressIndex
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.PostalAddressIndex))
                {
                    // The bag holds the enum value itself. The nullable return lets "not set" be
                    // distinguished from any index value.
                    return (BrametraPhysicalAddressIndex)this.PropertyBag[BrametraContactSchema.PostalAddressIndex];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.PostalAddressIndex] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Profession property.
        /// </summary>
        public string Profession
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Profession))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Profession];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Profession] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Spouse Name property.
        /// </summary>
        public string SpouseName
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.SpouseName))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.SpouseName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.SpouseName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Surname property.
        /// </summary>
        public string Surname
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Surname))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Surname];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Surname] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Wedding Anniversary property.
        /// </summary>
        public DateTime? WeddingAnniversary
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.WeddingAnniversary))
                {
                    // The bag holds a plain DateTime, which is unboxed here. An absent value reads
                    // as null.
                    return (DateTime)this.PropertyBag[BrametraContactSchema.WeddingAnniversary];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.WeddingAnniversary] = value;
            }
        }

        /// <summary>
        /// Gets or sets the HasPicture property.
        /// </summary>
        public bool HasPicture
        {
            get
            {
                // Short-circuits so the indexer is read only when the property is present. An
                // absent flag reads as false.
                return (
                    this.PropertyBag.Contains(BrametraContactSchema.HasPicture) &&
                    (bool)this.PropertyBag[BrametraContactSchema.HasPicture]
                );
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.HasPicture] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Assistant Phone number property
        /// </summary>
        public string AssistantPhone
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.AssistantPhone))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.AssistantPhone];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.AssistantPhone] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Business Fax property.
        /// </summary>
        public string BusinessFax
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.BusinessFax))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.BusinessFax];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.BusinessFax] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Business Phone property.
        /// </summary>
        public string BusinessPhone
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.BusinessPhone))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.BusinessPhone];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.BusinessPhone] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Business Phone 2 property.
        /// </summary>
        public string BusinessPhone2
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.BusinessPhone2))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.BusinessPhone2];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.BusinessPhone2] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Callback phone number property.
        /// </summary>
        public string Callback
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Callback))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Callback];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Callback] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Car Phone number property.
        /// </summary>
        public string CarPhone
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.CarPhone))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.CarPhone];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.CarPhone] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Company Main Phone property.
        /// </summary>
        public string CompanyMainPhone
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.CompanyMainPhone))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.CompanyMainPhone];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.CompanyMainPhone] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Home Fax property.
        /// </summary>
        public string HomeFax
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.HomeFax))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.HomeFax];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.HomeFax] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Home Phone number property.
        /// </summary>
        public string HomePhone
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.HomePhone))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.HomePhone];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.HomePhone] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Home Phone 2 number property.
        /// </summary>
        public string HomePhone2
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.HomePhone2))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.HomePhone2];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.HomePhone2] = value;
            }
        }

        /// <summary>
        /// Gets or sets the ISDN number property.
        /// </summary>
        public string Isdn
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Isdn))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Isdn];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Isdn] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Mobile Phone number property.
        /// </summary>
        public string MobilePhone
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.MobilePhone))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.MobilePhone];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.MobilePhone] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Primary Fax number property.
        /// </summary>
        public string PrimaryFax
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.PrimaryFax))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.PrimaryFax];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.PrimaryFax] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Other Telephone number property.
        /// </summary>
        public string OtherTelephone
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.OtherTelephone))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.OtherTelephone];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.OtherTelephone] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Pager number property.
        /// </summary>
        public string Pager
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Pager))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Pager];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Pager] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Primary Phone number property.
        /// </summary>
        public string PrimaryPhone
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.PrimaryPhone))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.PrimaryPhone];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.PrimaryPhone] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Radio Phone number property.
        /// </summary>
        public string RadioPhone
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.RadioPhone))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.RadioPhone];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.RadioPhone] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Telex number property.
        /// </summary>
        public string Telex
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.Telex))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.Telex];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.Telex] = value;
            }
        }

        /// <summary>
        /// Gets or sets the TTY/TDD number property.
        /// </summary>
        public string TtyTddPhone
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.TtyTddPhone))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.TtyTddPhone];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.TtyTddPhone] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Business Address property.
        /// </summary>
        public string BusinessAddress
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.BusinessAddress))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.BusinessAddress];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.BusinessAddress] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Business Address Street property.
        /// </summary>
        public string BusinessAddressStreet
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.BusinessAddressStreet))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.BusinessAddressStreet];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.BusinessAddressStreet] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Business Address City property.
        /// </summary>
        public string BusinessAddressCity
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.BusinessAddressCity))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.BusinessAddressCity];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.BusinessAddressCity] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Business Address State property.
        /// </summary>
        public string BusinessAddressState
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.BusinessAddressState))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.BusinessAddressState];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.BusinessAddressState] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Business Address Country Or Region property.
        /// </summary>
        public string BusinessAddressCountryOrRegion
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.BusinessAddressCountryOrRegion))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.BusinessAddressCountryOrRegion];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.BusinessAddressCountryOrRegion] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Business Address Postal Code property.
        /// </summary>
        public string BusinessAddressPostalCode
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.BusinessAddressPostalCode))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.BusinessAddressPostalCode];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.BusinessAddressPostalCode] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Home Address property.
        /// </summary>
        public string HomeAddress
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.HomeAddress))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.HomeAddress];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.HomeAddress] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Home Address Street property.
        /// </summary>
        public string HomeAddressStreet
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.HomeAddressStreet))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.HomeAddressStreet];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.HomeAddressStreet] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Home Address City property.
        /// </summary>
        public string HomeAddressCity
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.HomeAddressCity))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.HomeAddressCity];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.HomeAddressCity] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Home Address State property.
        /// </summary>
        public string HomeAddressState
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.HomeAddressState))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.HomeAddressState];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.HomeAddressState] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Home Address Country Or Region property.
        /// </summary>
        public string HomeAddressCountryOrRegion
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.HomeAddressCountryOrRegion))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.HomeAddressCountryOrRegion];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.HomeAddressCountryOrRegion] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Home Address Postal Code property.
        /// </summary>
        public string HomeAddressPostalCode
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.HomeAddressPostalCode))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.HomeAddressPostalCode];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.HomeAddressPostalCode] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Other Address property.
        /// </summary>
        public string OtherAddress
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.OtherAddress))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.OtherAddress];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.OtherAddress] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Other Address Street property.
        /// </summary>
        public string OtherAddressStreet
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.OtherAddressStreet))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.OtherAddressStreet];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.OtherAddressStreet] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Other Address City property.
        /// </summary>
        public string OtherAddressCity
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.OtherAddressCity))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.OtherAddressCity];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.OtherAddressCity] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Other Address State property.
        /// </summary>
        public string OtherAddressState
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.OtherAddressState))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.OtherAddressState];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.OtherAddressState] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Other Address Country Or Region property.
        /// </summary>
        public string OtherAddressCountryOrRegion
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.OtherAddressCountryOrRegion))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.OtherAddressCountryOrRegion];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.OtherAddressCountryOrRegion] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Other Address Postal Code property.
        /// </summary>
        public string OtherAddressPostalCode
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.OtherAddressPostalCode))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.OtherAddressPostalCode];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.OtherAddressPostalCode] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Business Card Display Definition property.
        /// </summary>
        public byte[] BusinessCardDisplayDefinition
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.BusinessCardDisplayDefinition))
                {
                    // Unlike the e-mail entry IDs, this binary value is stored and read as a plain
                    // byte[] with no BrametraBinaryProperty wrapper. Writers must keep it that way
                    // to match this cast.
                    return (byte[])this.PropertyBag[BrametraContactSchema.BusinessCardDisplayDefinition];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.BusinessCardDisplayDefinition] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Free/Busy Location property.
        /// </summary>
        public string FreeBusyLocation
        {
            get
            {
                if(this.PropertyBag.Contains(BrametraContactSchema.FreeBusyLocation))
                {
                    return (string)this.PropertyBag[BrametraContactSchema.FreeBusyLocation];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.PropertyBag[BrametraContactSchema.FreeBusyLocation] = value;
            }
        }

        /// <summary>
        /// Gets the Contact Picture.
        /// </summary>
        /// <remarks>This can be null if there is no contact picture.</remarks>
        public byte[] ContactPicture
        {
            get
            {
                // Returns the content of the first file attachment flagged as a contact photo.
                // Attachments of other types and file attachments without the flag are skipped,
                // and the result is null when none match.
                foreach(BrametraAttachment attachment in this.Attachments)
                {
                    BrametraFileAttachment fileAttachment = (attachment as BrametraFileAttachment);
                    if(fileAttachment != null && fileAttachment.IsContactPhoto)
                    {
                        return fileAttachment.Content;
                    }
                }

                return null;
            }
            // Replaces the content of the first flagged photo attachment if there is one. Only
            // when none exists does it add a new attachment, so repeated sets through this
            // property do not stack extra photo attachments.
            set
            {
                // If we already have a contact picture, just re-use that...
                foreach(BrametraAttachment attachment in this.Attachments)
                {
                    BrametraFileAttachment fileAttachment = (attachment as BrametraFileAttachment);
                    if(fileAttachment != null && fileAttachment.IsContactPhoto)
                    {
                        fileAttachment.Content = value;
                        return;
                    }
                }

                // Otherwise, create one...
                BrametraFileAttachment newAttav = new BrametraFileAttachment(this);
                // The new attachment always gets this name and a JPEG content type, whatever
                // format the bytes in value are actually in.
                newAttav.Name = "ContactPicture.jpg";
                newAttav.ContentType = "image/jpeg";
                newAttav.Content = value;
                newAttav.IsContactPhoto = true;
                // The attachment is only added to the item's attachment collection here. Nothing
                // in this setter saves it to the server.
                this.Attachments.AddAttachment(newAttav);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EwsContact"/> class.
        /// </summary>
        /// <param name="dataService"></param>
        public EwsContact(EwsDataService dataService)
            : base(dataService)
        {
            // A newly created contact is stamped with the contact item class. The constructor that
            // wraps an existing Contact leaves ItemClass as it comes from the wrapped item.
            this.ItemClass = "IPM.Contact";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EwsContact"/> class.
        /// </summary>
        /// <param name="dataService"></param>
        public EwsContact(EwsDataService dataService, Contact contact)
            : base(dataService, contact)
        {
        }
    }
}
