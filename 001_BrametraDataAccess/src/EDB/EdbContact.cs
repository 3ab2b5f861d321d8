using System;

using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EDB {
    /// <summary>
    /// Contact item whose fields are kept in the inherited PropertyBag, keyed by
    /// BrametraContactSchema properties. Nearly every getter returns null, or a default, when the
    /// property is absent. A setter always writes the key, even for null, so after a set Contains
    /// is true and a null stored value flows back through the cast.
    /// </summary>
    internal class EdbContact : EdbItem, IBrametraContact {
        public string FileUnder {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.FileUnder)) {
                    return (string)PropertyBag[BrametraContactSchema.FileUnder];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.FileUnder] = value;
            }
        }
        /// <summary>
        /// Absent maps to BrametraFileUnderId.None rather than to a nullable null. Callers
        /// therefore cannot tell an unset value from one explicitly stored as None.
        /// </summary>
        public BrametraFileUnderId FileUnderId {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.FileUnderId)) {
                    // The unboxing cast needs the stored object to be this enum, or a boxed value
                    // of its underlying type. Any other type throws InvalidCastException.
                    return (BrametraFileUnderId)PropertyBag[BrametraContactSchema.FileUnderId];
                } else {
                    return BrametraFileUnderId.None;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.FileUnderId] = value;
            }
        }
        public string DisplayNamePrefix {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.DisplayNamePrefix)) {
                    return (string)PropertyBag[BrametraContactSchema.DisplayNamePrefix];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.DisplayNamePrefix] = value;
            }
        }
        public string DisplayName {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.DisplayName)) {
                    return (string)PropertyBag[BrametraContactSchema.DisplayName];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.DisplayName] = value;
            }
        }
        public string GivenName {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.GivenName)) {
                    return (string)PropertyBag[BrametraContactSchema.GivenName];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.GivenName] = value;
            }
        }
        public string Initials {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Initials)) {
                    return (string)PropertyBag[BrametraContactSchema.Initials];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Initials] = value;
            }
        }
        public string MiddleName {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.MiddleName)) {
                    return (string)PropertyBag[BrametraContactSchema.MiddleName];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.MiddleName] = value;
            }
        }
        public string NickName {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.NickName)) {
                    return (string)PropertyBag[BrametraContactSchema.NickName];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.NickName] = value;
            }
        }
        public string CompanyName {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.CompanyName)) {
                    return (string)PropertyBag[BrametraContactSchema.CompanyName];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.CompanyName] = value;
            }
        }
        public string Email1DisplayName {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email1DisplayName)) {
                    return (string)PropertyBag[BrametraContactSchema.Email1DisplayName];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email1DisplayName] = value;
            }
        }
        public string Email1AddressType {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email1AddressType)) {
                    return (string)PropertyBag[BrametraContactSchema.Email1AddressType];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email1AddressType] = value;
            }
        }
        public string Email1EmailAddress {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email1EmailAddress)) {
                    return (string)PropertyBag[BrametraContactSchema.Email1EmailAddress];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email1EmailAddress] = value;
            }
        }
        public string Email1OriginalDisplayName {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email1OriginalDisplayName)) {
                    return (string)PropertyBag[BrametraContactSchema.Email1OriginalDisplayName];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email1OriginalDisplayName] = value;
            }
        }
        /// <summary>
        /// These are raw bytes straight from the bag, and the caller receives the stored array
        /// itself, not a copy made here.
        /// </summary>
        public byte[] Email1OriginalEntryId {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email1OriginalEntryId)) {
                    return (byte[])PropertyBag[BrametraContactSchema.Email1OriginalEntryId];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email1OriginalEntryId] = value;
            }
        }
        public string Email2DisplayName {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email2DisplayName)) {
                    return (string)PropertyBag[BrametraContactSchema.Email2DisplayName];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email2DisplayName] = value;
            }
        }
        public string Email2AddressType {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email2AddressType)) {
                    return (string)PropertyBag[BrametraContactSchema.Email2AddressType];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email2AddressType] = value;
            }
        }
        public string Email2EmailAddress {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email2EmailAddress)) {
                    return (string)PropertyBag[BrametraContactSchema.Email2EmailAddress];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email2EmailAddress] = value;
            }
        }
        public string Email2OriginalDisplayName {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email2OriginalDisplayName)) {
                    return (string)PropertyBag[BrametraContactSchema.Email2OriginalDisplayName];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email2OriginalDisplayName] = value;
            }
        }
        public byte[] Email2OriginalEntryId {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email2OriginalEntryId)) {
                    return (byte[])PropertyBag[BrametraContactSchema.Email2OriginalEntryId];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email2OriginalEntryId] = value;
            }
        }
        public string Email3DisplayName {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email3DisplayName)) {
                    return (string)PropertyBag[BrametraContactSchema.Email3DisplayName];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email3DisplayName] = value;
            }
        }
        public string Email3AddressType {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email3AddressType)) {
                    return (string)PropertyBag[BrametraContactSchema.Email3AddressType];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email3AddressType] = value;
            }
        }
        public string Email3EmailAddress {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email3EmailAddress)) {
                    return (string)PropertyBag[BrametraContactSchema.Email3EmailAddress];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email3EmailAddress] = value;
            }
        }
        public string Email3OriginalDisplayName {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email3OriginalDisplayName)) {
                    return (string)PropertyBag[BrametraContactSchema.Email3OriginalDisplayName];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email3OriginalDisplayName] = value;
            }
        }
        public byte[] Email3OriginalEntryId {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Email3OriginalEntryId)) {
                    return (byte[])PropertyBag[BrametraContactSchema.Email3OriginalEntryId];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Email3OriginalEntryId] = value;
            }
        }
        public string AssistantName {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.AssistantName)) {
                    return (string)PropertyBag[BrametraContactSchema.AssistantName];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.AssistantName] = value;
            }
        }
        /// <summary>
        /// The bag holds a plain DateTime. Null here means only that the property is missing.
        /// </summary>
        public DateTime? Birthday {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Birthday)) {
                    // Unboxing to DateTime throws NullReferenceException if null was stored by the
                    // setter. So assigning null and then reading it back is not symmetric: a
                    // missing property reads as null, but a stored null throws.
                    return (DateTime)PropertyBag[BrametraContactSchema.Birthday];
                } else {
                    return null;
                }
            }
            set {
                // A null assignment stores null under the key instead of removing the property.
                PropertyBag[BrametraContactSchema.Birthday] = value;
            }
        }
        public string BusinessHomePage {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessHomePage)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessHomePage];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.BusinessHomePage] = value;
            }
        }
        /// <summary>
        /// The returned list is whatever object the bag holds. Changing it may change the stored
        /// value, depending on how PropertyBag keeps it.
        /// </summary>
        public BrametraStringList Children {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Children)) {
                    return (BrametraStringList)PropertyBag[BrametraContactSchema.Children];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Children] = value;
            }
        }
        public BrametraStringList Companies {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Companies)) {
                    return (BrametraStringList)PropertyBag[BrametraContactSchema.Companies];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Companies] = value;
            }
        }
        public string Department {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Department)) {
                    return (string)PropertyBag[BrametraContactSchema.Department];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Department] = value;
            }
        }
        public string Generation {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Generation)) {
                    return (string)PropertyBag[BrametraContactSchema.Generation];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Generation] = value;
            }
        }
        public string InstantMessagingAddress {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.InstantMessagingAddress)) {
                    return (string)PropertyBag[BrametraContactSchema.InstantMessagingAddress];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.InstantMessagingAddress] = value;
            }
        }
        public string JobTitle {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.JobTitle)) {
                    return (string)PropertyBag[BrametraContactSchema.JobTitle];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.JobTitle] = value;
            }
        }
        public string Manager {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Manager)) {
                    return (string)PropertyBag[BrametraContactSchema.Manager];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Manager] = value;
            }
        }
        public string Mileage {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Mileage)) {
                    return (string)PropertyBag[BrametraContactSchema.Mileage];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Mileage] = value;
            }
        }
        public string OfficeLocation {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.OfficeLocation)) {
                    return (string)PropertyBag[BrametraContactSchema.OfficeLocation];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.OfficeLocation] = value;
            }
        }
        /// <summary>
        /// Same behaviour as Birthday. A missing value reads as null, but a stored null makes the
        /// enum unbox throw.
        /// </summary>
        public BrametraPhysicalAddressIndex? PostalAddressIndex {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.PostalAddressIndex)) {
                    return (BrametraPhysicalAddressIndex)PropertyBag[BrametraContactSchema.PostalAddressIndex];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.PostalAddressIndex] = value;
            }
        }
        public string Profession {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Profession)) {
                    return (string)PropertyBag[BrametraContactSchema.Profession];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Profession] = value;
            }
        }
        public string SpouseName {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.SpouseName)) {
                    return (string)PropertyBag[BrametraContactSchema.SpouseName];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.SpouseName] = value;
            }
        }
        public string Surname {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Surname)) {
                    return (string)PropertyBag[BrametraContactSchema.Surname];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Surname] = value;
            }
        }
        /// <summary>
        /// Same behaviour as Birthday. A missing value reads as null, but a stored null makes the
        /// unboxing cast throw.
        /// </summary>
        public DateTime? WeddingAnniversary {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.WeddingAnniversary)) {
                    return (DateTime)PropertyBag[BrametraContactSchema.WeddingAnniversary];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.WeddingAnniversary] = value;
            }
        }
        /// <summary>
        /// A missing flag reads as false. This flag is stored independently of any photo
        /// attachment, so it can disagree with ContactPicture.
        /// </summary>
        public bool HasPicture {
            get {
                return PropertyBag.Contains(BrametraContactSchema.HasPicture) &&
                       (bool)PropertyBag[BrametraContactSchema.HasPicture];
            }
            set { PropertyBag[BrametraContactSchema.HasPicture] = value; }
        }
        public string AssistantPhone {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.AssistantPhone)) {
                    return (string)PropertyBag[BrametraContactSchema.AssistantPhone];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.AssistantPhone] = value;
            }
        }
        public string BusinessFax {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessFax)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessFax];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.BusinessFax] = value;
            }
        }
        public string BusinessPhone {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessPhone)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessPhone];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.BusinessPhone] = value;
            }
        }
        public string BusinessPhone2 {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessPhone2)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessPhone2];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.BusinessPhone2] = value;
            }
        }
        public string Callback {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Callback)) {
                    return (string)PropertyBag[BrametraContactSchema.Callback];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Callback] = value;
            }
        }
        public string CarPhone {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.CarPhone)) {
                    return (string)PropertyBag[BrametraContactSchema.CarPhone];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.CarPhone] = value;
            }
        }
        public string CompanyMainPhone {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.CompanyMainPhone)) {
                    return (string)PropertyBag[BrametraContactSchema.CompanyMainPhone];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.CompanyMainPhone] = value;
            }
        }
        public string HomeFax {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.HomeFax)) {
                    return (string)PropertyBag[BrametraContactSchema.HomeFax];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.HomeFax] = value;
            }
        }
        public string HomePhone {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.HomePhone)) {
                    return (string)PropertyBag[BrametraContactSchema.HomePhone];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.HomePhone] = value;
            }
        }
        public string HomePhone2 {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.HomePhone2)) {
                    return (string)PropertyBag[BrametraContactSchema.HomePhone2];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.HomePhone2] = value;
            }
        }
        public string Isdn {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Isdn)) {
                    return (string)PropertyBag[BrametraContactSchema.Isdn];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Isdn] = value;
            }
        }
        public string MobilePhone {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.MobilePhone)) {
                    return (string)PropertyBag[BrametraContactSchema.MobilePhone];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.MobilePhone] = value;
            }
        }
        public string PrimaryFax {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.PrimaryFax)) {
                    return (string)PropertyBag[BrametraContactSchema.PrimaryFax];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.PrimaryFax] = value;
            }
        }
        public string OtherTelephone {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.OtherTelephone)) {
                    return (string)PropertyBag[BrametraContactSchema.OtherTelephone];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.OtherTelephone] = value;
            }
        }
        public string Pager {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Pager)) {
                    return (string)PropertyBag[BrametraContactSchema.Pager];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Pager] = value;
            }
        }
        public string PrimaryPhone {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.PrimaryPhone)) {
                    return (string)PropertyBag[BrametraContactSchema.PrimaryPhone];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.PrimaryPhone] = value;
            }
        }
        public string RadioPhone {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.RadioPhone)) {
                    return (string)PropertyBag[BrametraContactSchema.RadioPhone];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.RadioPhone] = value;
            }
        }
        public string Telex {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.Telex)) {
                    return (string)PropertyBag[BrametraContactSchema.Telex];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.Telex] = value;
            }
        }
        public string TtyTddPhone {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.TtyTddPhone)) {
                    return (string)PropertyBag[BrametraContactSchema.TtyTddPhone];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.TtyTddPhone] = value;
            }
        }
        /// <summary>
        /// The combined address string is stored on its own. Setting it does not update the street,
        /// city, state, country or postal code parts, and setting a part does not update it. The
        /// same is true for HomeAddress and OtherAddress.
        /// </summary>
        public string BusinessAddress {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddress)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddress];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.BusinessAddress] = value;
            }
        }
        public string BusinessAddressStreet {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressStreet)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressStreet];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.BusinessAddressStreet] = value;
            }
        }
        public string BusinessAddressCity {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressCity)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressCity];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.BusinessAddressCity] = value;
            }
        }
        public string BusinessAddressState {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressState)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressState];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.BusinessAddressState] = value;
            }
        }
        public string BusinessAddressCountryOrRegion {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressCountryOrRegion)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressCountryOrRegion];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.BusinessAddressCountryOrRegion] = value;
            }
        }
        public string BusinessAddressPostalCode {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessAddressPostalCode)) {
                    return (string)PropertyBag[BrametraContactSchema.BusinessAddressPostalCode];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.BusinessAddressPostalCode] = value;
            }
        }
        public string HomeAddress {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddress)) {
                    return (string)PropertyBag[BrametraContactSchema.HomeAddress];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.HomeAddress] = value;
            }
        }
        public string HomeAddressStreet {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressStreet)) {
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressStreet];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.HomeAddressStreet] = value;
            }
        }
        public string HomeAddressCity {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressCity)) {
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressCity];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.HomeAddressCity] = value;
            }
        }
        public string HomeAddressState {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressState)) {
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressState];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.HomeAddressState] = value;
            }
        }
        public string HomeAddressCountryOrRegion {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressCountryOrRegion)) {
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressCountryOrRegion];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.HomeAddressCountryOrRegion] = value;
            }
        }
        public string HomeAddressPostalCode {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.HomeAddressPostalCode)) {
                    return (string)PropertyBag[BrametraContactSchema.HomeAddressPostalCode];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.HomeAddressPostalCode] = value;
            }
        }
        public string OtherAddress {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddress)) {
                    return (string)PropertyBag[BrametraContactSchema.OtherAddress];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.OtherAddress] = value;
            }
        }
        public string OtherAddressStreet {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressStreet)) {
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressStreet];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.OtherAddressStreet] = value;
            }
        }
        public string OtherAddressCity {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressCity)) {
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressCity];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.OtherAddressCity] = value;
            }
        }
        public string OtherAddressState {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressState)) {
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressState];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.OtherAddressState] = value;
            }
        }
        public string OtherAddressCountryOrRegion {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressCountryOrRegion)) {
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressCountryOrRegion];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.OtherAddressCountryOrRegion] = value;
            }
        }
        public string OtherAddressPostalCode {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.OtherAddressPostalCode)) {
                    return (string)PropertyBag[BrametraContactSchema.OtherAddressPostalCode];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.OtherAddressPostalCode] = value;
            }
        }
        /// <summary>
        /// Opaque bytes are passed through without any interpretation or validation in this class.
        /// </summary>
        public byte[] BusinessCardDisplayDefinition {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.BusinessCardDisplayDefinition)) {
                    return (byte[])PropertyBag[BrametraContactSchema.BusinessCardDisplayDefinition];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.BusinessCardDisplayDefinition] = value;
            }
        }
        public string FreeBusyLocation {
            get {
                if (PropertyBag.Contains(BrametraContactSchema.FreeBusyLocation)) {
                    return (string)PropertyBag[BrametraContactSchema.FreeBusyLocation];
                } else {
                    return null;
                }
            }
            set {
                PropertyBag[BrametraContactSchema.FreeBusyLocation] = value;
            }
        }
        public byte[] ContactPicture {
            get {
                // Return the content of the first file attachment marked as the contact photo. A
                // contact with several such attachments only ever exposes the first one found in
                // enumeration order.
                foreach (BrametraAttachment attachment in Attachments) {
                    BrametraFileAttachment fileAttachment = attachment as BrametraFileAttachment;
                    if (fileAttachment != null && fileAttachment.IsContactPhoto) {
                        return fileAttachment.Content;
                    }
                }
                // Null means no file attachment is marked as the contact photo. HasPicture is a
                // separate stored flag, and this getter neither reads it nor keeps it in step.
                return null;
            }
            set {
                // Reuse an existing photo attachment so that repeated assignments replace the
                // content in place instead of piling up extra photo attachments.
                foreach (BrametraAttachment attachment in Attachments) {
                    BrametraFileAttachment fileAttachment = attachment as BrametraFileAttachment;
                    if (fileAttachment != null && fileAttachment.IsContactPhoto) {
                        // Setting null here keeps the attachment and only clears its content. The
                        // photo attachment itself is not removed.
                        fileAttachment.Content = value;
                        // Return right after the first match, mirroring the getter, so reads and
                        // writes always address the same attachment.
                        return;
                    }
                }
                // Reached only when no photo attachment exists yet. The new attachment is built
                // with this contact as its owner before it is added to the collection.
                BrametraFileAttachment newPicture =
                    new BrametraFileAttachment(this);
                // The name and content type are fixed whatever bytes are assigned, so callers are
                // expected to supply JPEG data. Nothing here checks the format.
                newPicture.Name = "ContactPicture.jpg";
                newPicture.ContentType = "image/jpeg";
                newPicture.Content = value;
                // Marked as the photo, so the getter finds it and a later assignment reuses it.
                // HasPicture is left unchanged.
                newPicture.IsContactPhoto = true;
                Attachments.AddAttachment(newPicture);
            }
        }

        /// <summary>
        /// Every EdbContact gets the contact message class on construction. That includes instances
        /// built for an existing item id, which overwrites whatever class that item had.
        /// </summary>
        public EdbContact(EdbDataService dataService, EdbItemId itemId) :
            base(dataService, itemId) {
            // The item class is what identifies this item as a contact to the store.
            ItemClass = "IPM.Contact";
        }
    }
}
