using System;
using System.Linq;
using Brametra.DataAccess.Common;
namespace Brametra.DataAccess.PST
{
    /// <summary>
    /// Contact item in a personal archive file. Every field except the photo lives in the inherited
    /// PropertyBag under a BrametraContactSchema key. Getters return null, or a typed default, when
    /// the key is absent. They cast the stored value directly, so a value of the wrong type throws
    /// InvalidCastException instead of reading as missing.
    /// </summary>
    class PstContact : PstItem, IBrametraContact
    {
        #region IBrametraContact Members
        /// <summary>
        /// String fields all follow one pattern: null when absent, otherwise the stored string,
        /// with the setter storing the value as given.
        /// </summary>
        public string FileUnder
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.FileUnder))
                    return (string)PropertyBag[BrametraContactSchema.FileUnder];
                else
                    return null;
            }
            // A null assignment is stored as is. The key's presence after that depends on the bag.
            set { PropertyBag[BrametraContactSchema.FileUnder] = value; }
        }

        /// <summary>
        /// Unlike the string fields, an absent value maps to BrametraFileUnderId.None rather than
        /// null, because the type is not nullable.
        /// </summary>
        public BrametraFileUnderId FileUnderId
        {
            get
            {
                // Contains is checked first so that a missing key yields None instead of a failed
                // cast.
                if (PropertyBag.Contains(BrametraContactSchema.FileUnderId))
                    return (BrametraFileUnderId)PropertyBag[BrametraContactSchema.FileUnderId];
                else
                    return BrametraFileUnderId.None;
            }
            set { PropertyBag[BrametraContactSchema.FileUnderId] = value; }
        }

        /// <summary>
        /// Follows the same null-when-absent string pattern.
        /// </summary>
        public string DisplayNamePrefix
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.DisplayNamePrefix))
                    return (string)PropertyBag[BrametraContactSchema.DisplayNamePrefix];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.DisplayNamePrefix] = value; }
        }

        /// <summary>
        /// Follows the same null-when-absent string pattern.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.DisplayName))
                    return (string)PropertyBag[BrametraContactSchema.DisplayName];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.DisplayName] = value; }
        }

        public string GivenName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.GivenName))
                    return (string)PropertyBag[BrametraContactSchema.GivenName];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.GivenName] = value; }
        }

        public string Initials
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Initials))
                    return (string)PropertyBag[BrametraContactSchema.Initials];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Initials] = value; }
        }

        public string MiddleName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.MiddleName))
                    return (string)PropertyBag[BrametraContactSchema.MiddleName];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.MiddleName] = value; }
        }

        public string NickName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.NickName))
                    return (string)PropertyBag[BrametraContactSchema.NickName];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.NickName] = value; }
        }

        public string CompanyName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.CompanyName))
                    return (string)PropertyBag[BrametraContactSchema.CompanyName];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.CompanyName] = value; }
        }

        /// <summary>
        /// The three e-mail slots (1, 2, 3) each have the same five fields under their own keys.
        /// </summary>
        public string Email1DisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email1DisplayName))
                    return (string)PropertyBag[BrametraContactSchema.Email1DisplayName];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Email1DisplayName] = value; }
        }

        /// <summary>
        /// The address type is kept as free text. No validation is done here.
        /// </summary>
        public string Email1AddressType
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email1AddressType))
                    return (string)PropertyBag[BrametraContactSchema.Email1AddressType];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Email1AddressType] = value; }
        }

        /// <summary>
        /// The address is stored as given, with no format check.
        /// </summary>
        public string Email1EmailAddress
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email1EmailAddress))
                    return (string)PropertyBag[BrametraContactSchema.Email1EmailAddress];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Email1EmailAddress] = value; }
        }

        public string Email1OriginalDisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email1OriginalDisplayName))
                    return (string)PropertyBag[BrametraContactSchema.Email1OriginalDisplayName];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Email1OriginalDisplayName] = value; }
        }

        /// <summary>
        /// Entry ids are stored wrapped in BrametraBinaryProperty and unwrapped on read. The bag
        /// holds the wrapper, not the raw array.
        /// </summary>
        public byte[] Email1OriginalEntryId
        {
            get
            {
                // The stored value must be a BrametraBinaryProperty. A raw byte[] stored under
                // this key would fail this cast.
                if (PropertyBag.Contains(BrametraContactSchema.Email1OriginalEntryId))
                    return ((BrametraBinaryProperty)PropertyBag[BrametraContactSchema.Email1OriginalEntryId]).Binary;                    
                else
                    return null;
            }
            // Any assigned value is wrapped, including null, so the key is then present even
            // though Binary may be null.
            set { PropertyBag[BrametraContactSchema.Email1OriginalEntryId] = new BrametraBinaryProperty(value); }
        }

        /// <summary>
        /// This is the second e-mail slot and is laid out like slot 1.
        /// </summary>
        public string Email2DisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email2DisplayName))
                    return (string)PropertyBag[BrametraContactSchema.Email2DisplayName];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Email2DisplayName] = value; }
        }

        public string Email2AddressType
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email2AddressType))
                    return (string)PropertyBag[BrametraContactSchema.Email2AddressType];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Email2AddressType] = value; }
        }

        public string Email2EmailAddress
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email2EmailAddress))
                    return (string)PropertyBag[BrametraContactSchema.Email2EmailAddress];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Email2EmailAddress] = value; }
        }

        public string Email2OriginalDisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email2OriginalDisplayName))
                    return (string)PropertyBag[BrametraContactSchema.Email2OriginalDisplayName];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Email2OriginalDisplayName] = value; }
        }

        /// <summary>
        /// Same wrapping rule as Email1OriginalEntryId.
        /// </summary>
        public byte[] Email2OriginalEntryId
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email2OriginalEntryId))
                    return ((BrametraBinaryProperty)PropertyBag[BrametraContactSchema.Email2OriginalEntryId]).Binary;
                else
                    return null;
            }
            // The value is wrapped on write to match the cast in the getter.
            set { PropertyBag[BrametraContactSchema.Email2OriginalEntryId] = new BrametraBinaryProperty(value); }
        }

        /// <summary>
        /// This is the third e-mail slot and is laid out like slot 1.
        /// </summary>
        public string Email3DisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email3DisplayName))
                    return (string)PropertyBag[BrametraContactSchema.Email3DisplayName];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Email3DisplayName] = value; }
        }

        public string Email3AddressType
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email3AddressType))
                    return (string)PropertyBag[BrametraContactSchema.Email3AddressType];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Email3AddressType] = value; }
        }

        public string Email3EmailAddress
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email3EmailAddress))
                    return (string)PropertyBag[BrametraContactSchema.Email3EmailAddress];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Email3EmailAddress] = value; }
        }

        public string Email3OriginalDisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email3OriginalDisplayName))
                    return (string)PropertyBag[BrametraContactSchema.Email3OriginalDisplayName];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Email3OriginalDisplayName] = value; }
        }

        /// <summary>
        /// Same wrapping rule as Email1OriginalEntryId.
        /// </summary>
        public byte[] Email3OriginalEntryId
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Email3OriginalEntryId))
                    return ((BrametraBinaryProperty)PropertyBag[BrametraContactSchema.Email3OriginalEntryId]).Binary;
                else
                    return null;
            }
            // The value is wrapped on write to match the cast in the getter.
            set { PropertyBag[BrametraContactSchema.Email3OriginalEntryId] = new BrametraBinaryProperty(value); }
        }

        public string AssistantName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.AssistantName))
                    return (string)PropertyBag[BrametraContactSchema.AssistantName];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.AssistantName] = value; }
        }

        /// <summary>
        /// The value is stored as a nullable DateTime. A missing key and a stored null both read as
        /// null.
        /// </summary>
        public DateTime? Birthday
        {
            get
            {
                // The value is unboxed as DateTime?, so a boxed DateTime or null both cast
                // cleanly.
                if (PropertyBag.Contains(BrametraContactSchema.Birthday))
                    return (DateTime?)PropertyBag[BrametraContactSchema.Birthday];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Birthday] = value; }
        }

        public string BusinessHomePage
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessHomePage))
                    return (string)PropertyBag[BrametraContactSchema.BusinessHomePage];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessHomePage] = value; }
        }

        /// <summary>
        /// This returns the stored list object itself, as the cast does not copy it. It is null
        /// when absent.
        /// </summary>
        public BrametraStringList Children
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Children))
                    return (BrametraStringList)PropertyBag[BrametraContactSchema.Children];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Children] = value; }
        }

        /// <summary>
        /// Same rule as Children: the stored list instance is returned, or null.
        /// </summary>
        public BrametraStringList Companies
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Companies))
                    return (BrametraStringList)PropertyBag[BrametraContactSchema.Companies];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Companies] = value; }
        }

        public string Department
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Department))
                    return (string)PropertyBag[BrametraContactSchema.Department];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Department] = value; }
        }

        public string Generation
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Generation))
                    return (string)PropertyBag[BrametraContactSchema.Generation];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Generation] = value; }
        }

        public string InstantMessagingAddress
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.InstantMessagingAddress))
                    return (string)PropertyBag[BrametraContactSchema.InstantMessagingAddress];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.InstantMessagingAddress] = value; }
        }

        public string JobTitle
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.JobTitle))
                    return (string)PropertyBag[BrametraContactSchema.JobTitle];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.JobTitle] = value; }
        }

        public string Manager
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Manager))
                    return (string)PropertyBag[BrametraContactSchema.Manager];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Manager] = value; }
        }

        /// <summary>
        /// This is stored as text, not a number.
        /// </summary>
        public string Mileage
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Mileage))
                    return (string)PropertyBag[BrametraContactSchema.Mileage];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Mileage] = value; }
        }

        public string OfficeLocation
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OfficeLocation))
                    return (string)PropertyBag[BrametraContactSchema.OfficeLocation];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.OfficeLocation] = value; }
        }

        /// <summary>
        /// This is a nullable enum. Absent reads as null, which is distinct from any enum member.
        /// </summary>
        public BrametraPhysicalAddressIndex? PostalAddressIndex
        {
            get
            {
                // The boxed enum must be exactly BrametraPhysicalAddressIndex, or the cast throws.
                if (PropertyBag.Contains(BrametraContactSchema.PostalAddressIndex))
                    return (BrametraPhysicalAddressIndex?)PropertyBag[BrametraContactSchema.PostalAddressIndex];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.PostalAddressIndex] = value; }
        }

        public string Profession
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Profession))
                    return (string)PropertyBag[BrametraContactSchema.Profession];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Profession] = value; }
        }

        public string SpouseName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.SpouseName))
                    return (string)PropertyBag[BrametraContactSchema.SpouseName];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.SpouseName] = value; }
        }

        public string Surname
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Surname))
                    return (string)PropertyBag[BrametraContactSchema.Surname];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Surname] = value; }
        }
        
        /// <summary>
        /// Same storage rule as Birthday: nullable, and null when absent.
        /// </summary>
        public DateTime? WeddingAnniversary
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.WeddingAnniversary))
                    return (DateTime?)PropertyBag[BrametraContactSchema.WeddingAnniversary];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.WeddingAnniversary] = value; }
        }

        /// <summary>
        /// A missing flag reads as false, so the getter never throws for an item that has no
        /// picture entry.
        /// </summary>
        public bool HasPicture
        {
            get
            {
                // The && short-circuits, so the cast runs only when the key is present.
                return PropertyBag.Contains(BrametraContactSchema.HasPicture) && (bool)PropertyBag[BrametraContactSchema.HasPicture];
            }
            set { PropertyBag[BrametraContactSchema.HasPicture] = value; }
        }

        /// <summary>
        /// The phone fields are plain strings with no number formatting or validation.
        /// </summary>
        public string AssistantPhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.AssistantPhone))
                    return (string)PropertyBag[BrametraContactSchema.AssistantPhone];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.AssistantPhone] = value; }
        }

        public string BusinessFax
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessFax))
                    return (string)PropertyBag[BrametraContactSchema.BusinessFax];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessFax] = value; }
        }

        public string BusinessPhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessPhone))
                    return (string)PropertyBag[BrametraContactSchema.BusinessPhone];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessPhone] = value; }
        }

        public string BusinessPhone2
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessPhone2))
                    return (string)PropertyBag[BrametraContactSchema.BusinessPhone2];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessPhone2] = value; }
        }

        public string Callback
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Callback))
                    return (string)PropertyBag[BrametraContactSchema.Callback];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Callback] = value; }
        }

        public string CarPhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.CarPhone))
                    return (string)PropertyBag[BrametraContactSchema.CarPhone];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.CarPhone] = value; }
        }

        public string CompanyMainPhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.CompanyMainPhone))
                    return (string)PropertyBag[BrametraContactSchema.CompanyMainPhone];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.CompanyMainPhone] = value; }
        }

        public string HomeFax
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomeFax))
                    return (string)PropertyBag[BrametraContactSchema.HomeFax];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.HomeFax] = value; }
        }

        public string HomePhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomePhone))
                    return (string)PropertyBag[BrametraContactSchema.HomePhone];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.HomePhone] = value; }
        }

        public string HomePhone2
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomePhone2))
                    return (string)PropertyBag[BrametraContactSchema.HomePhone2];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.HomePhone2] = value; }
        }

        public string Isdn
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Isdn))
                    return (string)PropertyBag[BrametraContactSchema.Isdn];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Isdn] = value; }
        }

        public string MobilePhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.MobilePhone))
                    return (string)PropertyBag[BrametraContactSchema.MobilePhone];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.MobilePhone] = value; }
        }

        public string PrimaryFax
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.PrimaryFax))
                    return (string)PropertyBag[BrametraContactSchema.PrimaryFax];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.PrimaryFax] = value; }
        }

        public string OtherTelephone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OtherTelephone))
                    return (string)PropertyBag[BrametraContactSchema.OtherTelephone];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.OtherTelephone] = value; }
        }

        public string Pager
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Pager))
                    return (string)PropertyBag[BrametraContactSchema.Pager];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Pager] = value; }
        }

        public string PrimaryPhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.PrimaryPhone))
                    return (string)PropertyBag[BrametraContactSchema.PrimaryPhone];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.PrimaryPhone] = value; }
        }

        public string RadioPhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.RadioPhone))
                    return (string)PropertyBag[BrametraContactSchema.RadioPhone];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.RadioPhone] = value; }
        }

        public string Telex
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.Telex))
                    return (string)PropertyBag[BrametraContactSchema.Telex];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.Telex] = value; }
        }

        public string TtyTddPhone
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.TtyTddPhone))
                    return (string)PropertyBag[BrametraContactSchema.TtyTddPhone];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.TtyTddPhone] = value; }
        }

        /// <summary>
        /// The full address text is stored separately from its street, city, state, country and
        /// postal code parts. Setting one does not update the others.
        /// </summary>
        public string BusinessAddress
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddress))
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddress];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessAddress] = value; }
        }

        /// <summary>
        /// This part is independent of BusinessAddress.
        /// </summary>
        public string BusinessAddressStreet
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressStreet))
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressStreet];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessAddressStreet] = value; }
        }

        public string BusinessAddressCity
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressCity))
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressCity];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessAddressCity] = value; }
        }

        public string BusinessAddressState
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressState))
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressState];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessAddressState] = value; }
        }

        public string BusinessAddressCountryOrRegion
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressCountryOrRegion))
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressCountryOrRegion];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessAddressCountryOrRegion] = value; }
        }

        public string BusinessAddressPostalCode
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressPostalCode))
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressPostalCode];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessAddressPostalCode] = value; }
        }

        /// <summary>
        /// The full home address is independent of its component fields below.
        /// </summary>
        public string HomeAddress
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddress))
                    return (string)PropertyBag[BrametraContactSchema.HomeAddress];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.HomeAddress] = value; }
        }

        public string HomeAddressStreet
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressStreet))
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressStreet];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.HomeAddressStreet] = value; }
        }

        public string HomeAddressCity
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressCity))
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressCity];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.HomeAddressCity] = value; }
        }

        public string HomeAddressState
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressState))
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressState];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.HomeAddressState] = value; }
        }

        public string HomeAddressCountryOrRegion
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressCountryOrRegion))
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressCountryOrRegion];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.HomeAddressCountryOrRegion] = value; }
        }

        public string HomeAddressPostalCode
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressPostalCode))
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressPostalCode];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.HomeAddressPostalCode] = value; }
        }

        /// <summary>
        /// The full other address is independent of its component fields below.
        /// </summary>
        public string OtherAddress
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddress))
                    return (string)PropertyBag[BrametraContactSchema.OtherAddress];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.OtherAddress] = value; }
        }

        public string OtherAddressStreet
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressStreet))
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressStreet];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.OtherAddressStreet] = value; }
        }

        public string OtherAddressCity
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressCity))
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressCity];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.OtherAddressCity] = value; }
        }

        public string OtherAddressState
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressState))
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressState];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.OtherAddressState] = value; }
        }

        public string OtherAddressCountryOrRegion
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressCountryOrRegion))
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressCountryOrRegion];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.OtherAddressCountryOrRegion] = value; }
        }

        public string OtherAddressPostalCode
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressPostalCode))
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressPostalCode];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.OtherAddressPostalCode] = value; }
        }

        /// <summary>
        /// Unlike the entry ids, this binary value is stored and read as a plain byte[] with no
        /// wrapper. The two kinds must not be mixed.
        /// </summary>
        public byte[] BusinessCardDisplayDefinition
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessCardDisplayDefinition))
                    return (byte[])PropertyBag[BrametraContactSchema.BusinessCardDisplayDefinition];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.BusinessCardDisplayDefinition] = value; }
        }

        /// <summary>
        /// Follows the same null-when-absent string pattern.
        /// </summary>
        public string FreeBusyLocation
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactSchema.FreeBusyLocation))
                    return (string)PropertyBag[BrametraContactSchema.FreeBusyLocation];
                else
                    return null;
            }
            set { PropertyBag[BrametraContactSchema.FreeBusyLocation] = value; }
        }

        /// <summary>
        /// The photo is not a property. It is the content of the first file attachment flagged
        /// IsContactPhoto.
        /// </summary>
        public byte[] ContactPicture
        {
            get
            {
                // The attachments are walked in order and only the first photo attachment counts.
                // Any later ones are ignored on both read and write.
                foreach (BrametraAttachment attachment in Attachments)
                {
                    // Non-file attachments cannot be photos and are skipped.
                    if (attachment is BrametraFileAttachment fileAttachment)
                    {
                        if (fileAttachment.IsContactPhoto)
                        {
                            return fileAttachment.Content;
                        }
                    }
                }
                // No photo attachment found, so the result is null rather than an empty array.
                return null;
            }
            // HasPicture is a separate property, and this setter leaves it unchanged. Callers that
            // rely on HasPicture must set it themselves.
            set
            {
                // An existing photo attachment is reused, so repeated sets never add a second one.
                foreach (BrametraAttachment attachment in Attachments)
                {
                    if (attachment is BrametraFileAttachment fileAttachment)
                    {
                        if (fileAttachment.IsContactPhoto)
                        {
                            fileAttachment.Content = value;
                            // Returning here keeps the add below from running once an existing
                            // photo has been updated.
                            return;
                        }
                    }
                }
                // This is reached only when no photo attachment exists yet. A new JPEG-named file
                // attachment owned by this item is appended, whatever format the bytes are in.
                Attachments.AddAttachment(new BrametraFileAttachment(this)
                {
                    Name = "ContactPicture.jpg",
                    ContentType = "image/jpeg",
                    IsContactPhoto = true,
                    Content = value
                });
            }
        }

        #endregion // IBrametraContact Members

        /// <summary>
        /// The base constructor runs first, so ItemClass is set after the base has been initialised
        /// with the data service and item id.
        /// </summary>
        public PstContact(PstDataService dataService, PstItemId itemId) : base(dataService, itemId)
        {
            // This marks the item as a contact. Overwriting it later would make the item read as a
            // different kind of item.
            ItemClass = "IPM.Contact";
        }
    }
}
