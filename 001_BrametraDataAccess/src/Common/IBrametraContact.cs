using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A contact. Absent values read as null.
    /// </summary>
    interface IBrametraContact : IBrametraItem
    {
        /// <summary>
        /// The filing text and its id are two separate properties; nothing in this interface ties
        /// their values together.
        /// </summary>
        string FileUnder { get; set; }
        BrametraFileUnderId FileUnderId { get; set; }
        string DisplayNamePrefix { get; set; }
        string DisplayName { get; set; }
        string GivenName { get; set; }
        string Initials { get; set; }
        string MiddleName { get; set; }
        string NickName { get; set; }
        string CompanyName { get; set; }
        /// <summary>
        /// Each of the three e-mail slots has the same five members. Its original entry id is raw
        /// bytes, so an absent one reads as a null array.
        /// </summary>
        string Email1DisplayName { get; set; }
        string Email1AddressType { get; set; }
        string Email1EmailAddress { get; set; }
        string Email1OriginalDisplayName { get; set; }
        byte[] Email1OriginalEntryId { get; set; }
        string Email2DisplayName { get; set; }
        string Email2AddressType { get; set; }
        string Email2EmailAddress { get; set; }
        string Email2OriginalDisplayName { get; set; }
        byte[] Email2OriginalEntryId { get; set; }
        string Email3DisplayName { get; set; }
        string Email3AddressType { get; set; }
        string Email3EmailAddress { get; set; }
        string Email3OriginalDisplayName { get; set; }
        byte[] Email3OriginalEntryId { get; set; }
        string AssistantName { get; set; }
        /// <summary>
        /// Nullable, so an unset birthday or anniversary reads as null rather than as a default
        /// DateTime.
        /// </summary>
        DateTime? Birthday { get; set; }
        string BusinessHomePage { get; set; }
        /// <summary>
        /// Children and Companies hold lists of strings, not single strings.
        /// </summary>
        BrametraStringList Children { get; set; }
        BrametraStringList Companies { get; set; }
        string Department { get; set; }
        string Generation { get; set; }
        string InstantMessagingAddress { get; set; }
        string JobTitle { get; set; }
        string Manager { get; set; }
        string Mileage { get; set; }
        string OfficeLocation { get; set; }
        /// <summary>
        /// Nullable: when no postal address is chosen, this reads as null.
        /// </summary>
        BrametraPhysicalAddressIndex? PostalAddressIndex { get; set; }
        string Profession { get; set; }
        string SpouseName { get; set; }
        string Surname { get; set; }
        DateTime? WeddingAnniversary { get; set; }
        /// <summary>
        /// A plain bool, so unlike the other members an absent value cannot read as null.
        /// </summary>
        bool HasPicture { get; set; }
        string AssistantPhone { get; set; }
        string BusinessFax { get; set; }
        string BusinessPhone { get; set; }
        string BusinessPhone2 { get; set; }
        string Callback { get; set; }
        string CarPhone { get; set; }
        string CompanyMainPhone { get; set; }
        string HomeFax { get; set; }
        string HomePhone { get; set; }
        string HomePhone2 { get; set; }
        string Isdn { get; set; }
        string MobilePhone { get; set; }
        string PrimaryFax { get; set; }
        string OtherTelephone { get; set; }
        string Pager { get; set; }
        string PrimaryPhone { get; set; }
        string RadioPhone { get; set; }
        string Telex { get; set; }
        string TtyTddPhone { get; set; }
        /// <summary>
        /// Each address has a combined text and separate parts; nothing here keeps the two
        /// consistent.
        /// </summary>
        string BusinessAddress { get; set; }
        string BusinessAddressStreet { get; set; }
        string BusinessAddressCity { get; set; }
        string BusinessAddressState { get; set; }
        string BusinessAddressCountryOrRegion { get; set; }
        string BusinessAddressPostalCode { get; set; }
        string HomeAddress { get; set; }
        string HomeAddressStreet { get; set; }
        string HomeAddressCity { get; set; }
        string HomeAddressState { get; set; }
        string HomeAddressCountryOrRegion { get; set; }
        string HomeAddressPostalCode { get; set; }
        string OtherAddress { get; set; }
        string OtherAddressStreet { get; set; }
        string OtherAddressCity { get; set; }
        string OtherAddressState { get; set; }
        string OtherAddressCountryOrRegion { get; set; }
        string OtherAddressPostalCode { get; set; }
        /// <summary>
        /// Binary properties read as null when absent.
        /// </summary>
        byte[] BusinessCardDisplayDefinition { get; set; }
        string FreeBusyLocation { get; set; }
        byte[] ContactPicture { get; set; }
    }
}
