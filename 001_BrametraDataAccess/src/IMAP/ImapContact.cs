using System;
using System.Linq;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.IMAP
{
    /// <summary>
    /// Contact item stored as a message in an IMAP folder. Every field except the photo is read
    /// from and written to the property bag inherited from the item base class, keyed by the
    /// matching entry in the contact schema. Getters return null, or the stated default, when a key
    /// has never been set, so callers must treat null as "not present" rather than as an empty
    /// value.
    /// </summary>
    class ImapContact : ImapItem, IBrametraContact
    {
        /// <summary>
        /// The pattern below is repeated for every field: check that the key is present before
        /// indexing, so reading a field that was never set gives null instead of failing on a
        /// missing key. The setter writes the value as given, with no trimming or validation.
        /// </summary>
        public string FileUnder
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.FileUnder)) {
                    return (string)PropertyBag[BrametraContactSchema.FileUnder];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.FileUnder] = value; }
        }

        /// <summary>
        /// A missing key reads as BrametraFileUnderId.None rather than null, because the property
        /// type is a non-nullable enum.
        /// </summary>
        public BrametraFileUnderId FileUnderId
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.FileUnderId)) {
                    // The stored value is cast straight to the enum, so it must have been stored
                    // as that enum type; a value of another type in the bag would make this cast
                    // throw.
                    return (BrametraFileUnderId)PropertyBag[BrametraContactSchema.FileUnderId];
                }
                return BrametraFileUnderId.None;
            }
            set { PropertyBag[BrametraContactSchema.FileUnderId] = value; }
        }

        public string DisplayNamePrefix
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.DisplayNamePrefix)) {
                    return (string)PropertyBag[BrametraContactSchema.DisplayNamePrefix];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.DisplayNamePrefix] = value; }
        }

        public string DisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.DisplayName)) {
                    return (string)PropertyBag[BrametraContactSchema.DisplayName];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.DisplayName] = value; }
        }

        public string GivenName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.GivenName)) {
                    return (string)PropertyBag[BrametraContactSchema.GivenName];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.GivenName] = value; }
        }

        public string Initials
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Initials)) {
                    return (string)PropertyBag[BrametraContactSchema.Initials];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Initials] = value; }
        }

        public string MiddleName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.MiddleName)) {
                    return (string)PropertyBag[BrametraContactSchema.MiddleName];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.MiddleName] = value; }
        }

        public string NickName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.NickName)) {
                    return (string)PropertyBag[BrametraContactSchema.NickName];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.NickName] = value; }
        }

        public string CompanyName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.CompanyName)) {
                    return (string)PropertyBag[BrametraContactSchema.CompanyName];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.CompanyName] = value; }
        }

        public string Email1DisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email1DisplayName)) {
                    return (string)PropertyBag[BrametraContactSchema.Email1DisplayName];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email1DisplayName] = value; }
        }

        public string Email1AddressType
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email1AddressType)) {
                    return (string)PropertyBag[BrametraContactSchema.Email1AddressType];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email1AddressType] = value; }
        }

        public string Email1EmailAddress
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email1EmailAddress)) {
                    return (string)PropertyBag[BrametraContactSchema.Email1EmailAddress];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email1EmailAddress] = value; }
        }

        public string Email1OriginalDisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email1OriginalDisplayName)) {
                    return (string)PropertyBag[BrametraContactSchema.Email1OriginalDisplayName];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email1OriginalDisplayName] = value; }
        }

        /// <summary>
        /// Binary members hand back the stored array itself, so a caller that changes the returned
        /// bytes changes what the bag holds for this item.
        /// </summary>
        public byte[] Email1OriginalEntryId
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email1OriginalEntryId)) {
                    return (byte[])PropertyBag[BrametraContactSchema.Email1OriginalEntryId];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email1OriginalEntryId] = value; }
        }

        public string Email2DisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email2DisplayName)) {
                    return (string)PropertyBag[BrametraContactSchema.Email2DisplayName];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email2DisplayName] = value; }
        }

        public string Email2AddressType
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email2AddressType)) {
                    return (string)PropertyBag[BrametraContactSchema.Email2AddressType];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email2AddressType] = value; }
        }

        public string Email2EmailAddress
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email2EmailAddress)) {
                    return (string)PropertyBag[BrametraContactSchema.Email2EmailAddress];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email2EmailAddress] = value; }
        }

        public string Email2OriginalDisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email2OriginalDisplayName)) {
                    return (string)PropertyBag[BrametraContactSchema.Email2OriginalDisplayName];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email2OriginalDisplayName] = value; }
        }

        public byte[] Email2OriginalEntryId
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email2OriginalEntryId)) {
                    return (byte[])PropertyBag[BrametraContactSchema.Email2OriginalEntryId];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email2OriginalEntryId] = value; }
        }

        public string Email3DisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email3DisplayName)) {
                    return (string)PropertyBag[BrametraContactSchema.Email3DisplayName];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email3DisplayName] = value; }
        }

        public string Email3AddressType
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email3AddressType)) {
                    return (string)PropertyBag[BrametraContactSchema.Email3AddressType];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email3AddressType] = value; }
        }

        public string Email3EmailAddress
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email3EmailAddress)) {
                    return (string)PropertyBag[BrametraContactSchema.Email3EmailAddress];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email3EmailAddress] = value; }
        }

        public string Email3OriginalDisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email3OriginalDisplayName)) {
                    return (string)PropertyBag[BrametraContactSchema.Email3OriginalDisplayName];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email3OriginalDisplayName] = value; }
        }

        public byte[] Email3OriginalEntryId
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email3OriginalEntryId)) {
                    return (byte[])PropertyBag[BrametraContactSchema.Email3OriginalEntryId];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Email3OriginalEntryId] = value; }
        }

        public string AssistantName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.AssistantName)) {
                    return (string)PropertyBag[BrametraContactSchema.AssistantName];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.AssistantName] = value; }
        }

        /// <summary>
        /// The stored value is unboxed as DateTime and then widened to the nullable return type. A
        /// missing key is the only case that gives null here.
        /// </summary>
        public DateTime? Birthday
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Birthday)) {
                    return (DateTime)PropertyBag[BrametraContactSchema.Birthday];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Birthday] = value; }
        }

        public string BusinessHomePage
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessHomePage)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessHomePage];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessHomePage] = value; }
        }

        /// <summary>
        /// Lists are returned as the stored object, so adding to or removing from the returned list
        /// acts on the contact's own data.
        /// </summary>
        public BrametraStringList Children
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Children)) {
                    return (BrametraStringList)PropertyBag[BrametraContactSchema.Children];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Children] = value; }
        }

        public BrametraStringList Companies
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Companies)) {
                    return (BrametraStringList)PropertyBag[BrametraContactSchema.Companies];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Companies] = value; }
        }

        public string Department
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Department)) {
                    return (string)PropertyBag[BrametraContactSchema.Department];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Department] = value; }
        }

        public string Generation
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Generation)) {
                    return (string)PropertyBag[BrametraContactSchema.Generation];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Generation] = value; }
        }

        public string InstantMessagingAddress
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.InstantMessagingAddress)) {
                    return (string)PropertyBag[BrametraContactSchema.InstantMessagingAddress];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.InstantMessagingAddress] = value; }
        }

        public string JobTitle
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.JobTitle)) {
                    return (string)PropertyBag[BrametraContactSchema.JobTitle];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.JobTitle] = value; }
        }

        public string Manager
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Manager)) {
                    return (string)PropertyBag[BrametraContactSchema.Manager];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Manager] = value; }
        }

        public string Mileage
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Mileage)) {
                    return (string)PropertyBag[BrametraContactSchema.Mileage];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Mileage] = value; }
        }

        public string OfficeLocation
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OfficeLocation)) {
                    return (string)PropertyBag[BrametraContactSchema.OfficeLocation];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.OfficeLocation] = value; }
        }

        /// <summary>
        /// A missing key reads as null, which lets callers tell "no postal address chosen" apart
        /// from any real index value of the enum.
        /// </summary>
        public BrametraPhysicalAddressIndex? PostalAddressIndex
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.PostalAddressIndex)) {
                    return (BrametraPhysicalAddressIndex)PropertyBag[BrametraContactSchema.PostalAddressIndex];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.PostalAddressIndex] = value; }
        }

        public string Profession
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Profession)) {
                    return (string)PropertyBag[BrametraContactSchema.Profession];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Profession] = value; }
        }

        public string SpouseName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.SpouseName)) {
                    return (string)PropertyBag[BrametraContactSchema.SpouseName];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.SpouseName] = value; }
        }

        public string Surname
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Surname)) {
                    return (string)PropertyBag[BrametraContactSchema.Surname];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Surname] = value; }
        }

        public DateTime? WeddingAnniversary
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.WeddingAnniversary)) {
                    return (DateTime)PropertyBag[BrametraContactSchema.WeddingAnniversary];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.WeddingAnniversary] = value; }
        }

        /// <summary>
        /// Unlike the other members, a missing flag reads as false rather than null, since the
        /// property type is a plain bool. Setting this value only writes the flag; it does not add
        /// or remove the photo attachment.
        /// </summary>
        public bool HasPicture
        {
            get
            {
                // The short-circuit "&&" means the cast runs only when the key is present, so a
                // contact that never had the flag set reads as false without touching the bag.
                return PropertyBag.Contains(BrametraContactSchema.HasPicture) && (bool)PropertyBag[BrametraContactSchema.HasPicture];
            }
            set { PropertyBag[BrametraContactSchema.HasPicture] = value; }
        }

        public string AssistantPhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.AssistantPhone)) {
                    return (string)PropertyBag[BrametraContactSchema.AssistantPhone];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.AssistantPhone] = value; }
        }

        public string BusinessFax
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessFax)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessFax];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessFax] = value; }
        }

        public string BusinessPhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessPhone)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessPhone];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessPhone] = value; }
        }

        public string BusinessPhone2
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessPhone2)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessPhone2];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessPhone2] = value; }
        }

        public string Callback
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Callback)) {
                    return (string)PropertyBag[BrametraContactSchema.Callback];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Callback] = value; }
        }

        public string CarPhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.CarPhone)) {
                    return (string)PropertyBag[BrametraContactSchema.CarPhone];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.CarPhone] = value; }
        }

        public string CompanyMainPhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.CompanyMainPhone)) {
                    return (string)PropertyBag[BrametraContactSchema.CompanyMainPhone];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.CompanyMainPhone] = value; }
        }

        public string HomeFax
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomeFax)) {
                    return (string)PropertyBag[BrametraContactSchema.HomeFax];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.HomeFax] = value; }
        }

        public string HomePhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomePhone)) {
                    return (string)PropertyBag[BrametraContactSchema.HomePhone];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.HomePhone] = value; }
        }

        public string HomePhone2
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomePhone2)) {
                    return (string)PropertyBag[BrametraContactSchema.HomePhone2];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.HomePhone2] = value; }
        }

        public string Isdn
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Isdn)) {
                    return (string)PropertyBag[BrametraContactSchema.Isdn];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Isdn] = value; }
        }

        public string MobilePhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.MobilePhone)) {
                    return (string)PropertyBag[BrametraContactSchema.MobilePhone];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.MobilePhone] = value; }
        }

        public string PrimaryFax
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.PrimaryFax)) {
                    return (string)PropertyBag[BrametraContactSchema.PrimaryFax];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.PrimaryFax] = value; }
        }

        public string OtherTelephone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OtherTelephone)) {
                    return (string)PropertyBag[BrametraContactSchema.OtherTelephone];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.OtherTelephone] = value; }
        }

        public string Pager
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Pager)) {
                    return (string)PropertyBag[BrametraContactSchema.Pager];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Pager] = value; }
        }

        public string PrimaryPhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.PrimaryPhone)) {
                    return (string)PropertyBag[BrametraContactSchema.PrimaryPhone];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.PrimaryPhone] = value; }
        }

        public string RadioPhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.RadioPhone)) {
                    return (string)PropertyBag[BrametraContactSchema.RadioPhone];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.RadioPhone] = value; }
        }

        public string Telex
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Telex)) {
                    return (string)PropertyBag[BrametraContactSchema.Telex];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.Telex] = value; }
        }

        public string TtyTddPhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.TtyTddPhone)) {
                    return (string)PropertyBag[BrametraContactSchema.TtyTddPhone];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.TtyTddPhone] = value; }
        }

        /// <summary>
        /// The full address string and its separate parts are independent keys. Setting one does
        /// not update the others, so a caller that changes the street must also change the full
        /// address if both are to agree.
        /// </summary>
        public string BusinessAddress
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddress)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddress];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessAddress] = value; }
        }

        public string BusinessAddressStreet
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressStreet)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressStreet];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessAddressStreet] = value; }
        }

        public string BusinessAddressCity
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressCity)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressCity];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessAddressCity] = value; }
        }

        public string BusinessAddressState
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressState)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressState];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessAddressState] = value; }
        }

        public string BusinessAddressCountryOrRegion
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressCountryOrRegion)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressCountryOrRegion];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessAddressCountryOrRegion] = value; }
        }

        public string BusinessAddressPostalCode
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressPostalCode)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressPostalCode];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessAddressPostalCode] = value; }
        }

        public string HomeAddress
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddress)) {
                    return (string)PropertyBag[BrametraContactSchema.HomeAddress];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.HomeAddress] = value; }
        }

        public string HomeAddressStreet
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressStreet)) {
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressStreet];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.HomeAddressStreet] = value; }
        }

        public string HomeAddressCity
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressCity)) {
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressCity];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.HomeAddressCity] = value; }
        }

        public string HomeAddressState
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressState)) {
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressState];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.HomeAddressState] = value; }
        }

        public string HomeAddressCountryOrRegion
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressCountryOrRegion)) {
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressCountryOrRegion];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.HomeAddressCountryOrRegion] = value; }
        }

        public string HomeAddressPostalCode
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressPostalCode)) {
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressPostalCode];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.HomeAddressPostalCode] = value; }
        }

        public string OtherAddress
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddress)) {
                    return (string)PropertyBag[BrametraContactSchema.OtherAddress];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.OtherAddress] = value; }
        }

        public string OtherAddressStreet
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressStreet)) {
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressStreet];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.OtherAddressStreet] = value; }
        }

        public string OtherAddressCity
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressCity)) {
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressCity];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.OtherAddressCity] = value; }
        }

        public string OtherAddressState
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressState)) {
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressState];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.OtherAddressState] = value; }
        }

        public string OtherAddressCountryOrRegion
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressCountryOrRegion)) {
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressCountryOrRegion];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.OtherAddressCountryOrRegion] = value; }
        }

        public string OtherAddressPostalCode
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressPostalCode)) {
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressPostalCode];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.OtherAddressPostalCode] = value; }
        }

        /// <summary>
        /// Returned as raw bytes exactly as stored; this class does not read or build their layout.
        /// </summary>
        public byte[] BusinessCardDisplayDefinition
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessCardDisplayDefinition)) {
                    return (byte[])PropertyBag[BrametraContactSchema.BusinessCardDisplayDefinition];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessCardDisplayDefinition] = value; }
        }

        public string FreeBusyLocation
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.FreeBusyLocation)) {
                    return (string)PropertyBag[BrametraContactSchema.FreeBusyLocation];
                }
                return null;
            }
            set { PropertyBag[BrametraContactSchema.FreeBusyLocation] = value; }
        }

        /// <summary>
        /// The photo is not kept in the property bag like every other member here; it lives in the
        /// item's attachment list as the first file attachment flagged as a contact photo. Reading
        /// and writing both scan the list in order, so if more than one flagged attachment exists,
        /// only the first is ever seen or changed.
        /// </summary>
        public byte[] ContactPicture
        {
            get
            {
                // Attachments that are not file attachments are skipped by the "as" cast, and file
                // attachments without the photo flag are ignored. Null is returned when nothing
                // matches, whatever HasPicture says, because the two are not kept in step by this
                // class.
                foreach (var attachment in this.Attachments) {
                    var fileAttachment = attachment as BrametraFileAttachment;
                    if (fileAttachment != null && fileAttachment.IsContactPhoto) {
                        return fileAttachment.Content;
                    }
                }
                return null;
            }
            set
            {
                // Reuse the existing flagged attachment when there is one, so repeated assignments
                // replace the bytes in place instead of piling up extra photo attachments on the
                // item.
                foreach (var attachment in this.Attachments) {
                    var fileAttachment = attachment as BrametraFileAttachment;
                    if (fileAttachment != null && fileAttachment.IsContactPhoto) {
                        fileAttachment.Content = value;
                        // Return at once after updating, so the code below that creates a new
                        // attachment runs only when no photo attachment was found.
                        return;
                    }
                }
                // No photo attachment exists yet, so one is built with a fixed file name and a
                // JPEG content type. The bytes are stored as given and are not checked to be JPEG
                // data. A null value still creates the attachment here, with null content.
                var newFileAttachment = new BrametraFileAttachment(this);
                newFileAttachment.Name = "ContactPicture.jpg";
                newFileAttachment.ContentType = "image/jpeg";
                newFileAttachment.IsContactPhoto = true;
                newFileAttachment.Content = value;
                // The new attachment is added to the list only after its name, type and content
                // are set, so the list never holds a half-filled photo entry from this setter.
                this.Attachments.AddAttachment(newFileAttachment);
            }
        }

        /// <summary>
        /// Wraps a message already fetched from the server. The item class is not set here, so
        /// whatever the base class reads from the message is kept as it is.
        /// </summary>
        public ImapContact(ImapDataService dataService, Chilkat.Email email) : base(dataService, email)
        {
        }

        /// <summary>
        /// Builds a new contact with no backing message. The item class is set so the item is
        /// recognised as a contact when it is saved; a contact made this way starts with no
        /// properties, so every getter returns its empty value until something is assigned.
        /// </summary>
        public ImapContact(ImapDataService dataService) : base(dataService, (Chilkat.Email)null)
        {
            ItemClass = "IPM.Contact";
        }
    }
}
