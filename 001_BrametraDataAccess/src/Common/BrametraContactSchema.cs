#region Namespace


#endregion

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents the schema of a Contact.
    /// </summary>
    internal class BrametraContactSchema : BrametraItemSchema
    {
        #region Properties

        /// <summary>
        /// Represents the FileUnder property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition FileUnder = new BrametraWrappedStringPropertyDefinition("FileUnder");

        /// <summary>
        /// Represents the FileUnderId property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition FileUnderId = new BrametraGenericPropertyDefinition<BrametraFileUnderId>("FileUnderId");

        /// <summary>
        /// Represents the DisplayNamePrefix property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition DisplayNamePrefix = new BrametraWrappedStringPropertyDefinition("DisplayNamePrefix");

        /// <summary>
        /// Represents the DisplayName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition DisplayName = new BrametraWrappedStringPropertyDefinition("DisplayName");

        /// <summary>
        /// Represents the GivenName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition GivenName = new BrametraWrappedStringPropertyDefinition("GivenName");

        /// <summary>
        /// Represents the Initials property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Initials = new BrametraWrappedStringPropertyDefinition("Initials");

        /// <summary>
        /// Represents the MiddleName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition MiddleName = new BrametraWrappedStringPropertyDefinition("MiddleName");

        /// <summary>
        /// Represents the NickName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition NickName = new BrametraWrappedStringPropertyDefinition("Nickname");

        /// <summary>
        /// Represents the CompanyName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition CompanyName = new BrametraWrappedStringPropertyDefinition("CompanyName");

        /// <summary>
        /// Represents the Email1DisplayName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email1DisplayName = new BrametraWrappedStringPropertyDefinition("Email1DisplayName");

        /// <summary>
        /// Represents the Email1AddressType property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email1AddressType = new BrametraStringPropertyDefinition("Email1AddressType");

        /// <summary>
        /// Represents the Email1EmailAddress property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email1EmailAddress = new BrametraWrappedStringPropertyDefinition("Email1EmailAddress");

        /// <summary>
        /// Represents the Email1OriginalDisplayName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email1OriginalDisplayName = new BrametraWrappedStringPropertyDefinition("Email1OriginalDisplayName");

        /// <summary>
        /// Represents the Email1OriginalEntryId property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email1OriginalEntryId = new BrametraBinaryPropertyDefinition<BrametraBinaryProperty>("Email1OriginalEntryId");

        /// <summary>
        /// Represents the Email2DisplayName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email2DisplayName = new BrametraWrappedStringPropertyDefinition("Email2DisplayName");

        /// <summary>
        /// Represents the Email2AddressType property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email2AddressType = new BrametraStringPropertyDefinition("Email2AddressType");

        /// <summary>
        /// Represents the Email2EmailAddress property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email2EmailAddress = new BrametraWrappedStringPropertyDefinition("Email2EmailAddress");

        /// <summary>
        /// Represents the Email2OriginalDisplayName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email2OriginalDisplayName = new BrametraWrappedStringPropertyDefinition("Email2OriginalDisplayName");

        /// <summary>
        /// Represents the Email2OriginalEntryId property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email2OriginalEntryId = new BrametraBinaryPropertyDefinition<BrametraBinaryProperty>("Email2OriginalEntryId");

        /// <summary>
        /// Represents the Email3DisplayName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email3DisplayName = new BrametraWrappedStringPropertyDefinition("Email3DisplayName");

        /// <summary>
        /// Represents the Email3AddressType property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email3AddressType = new BrametraStringPropertyDefinition("Email3AddressType");

        /// <summary>
        /// Represents the Email3EmailAddress property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email3EmailAddress = new BrametraWrappedStringPropertyDefinition("Email3EmailAddress");

        /// <summary>
        /// Represents the Email3OriginalDisplayName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email3OriginalDisplayName = new BrametraWrappedStringPropertyDefinition("Email3OriginalDisplayName");

        /// <summary>
        /// Represents the Email3OriginalEntryId property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Email3OriginalEntryId = new BrametraBinaryPropertyDefinition<BrametraBinaryProperty>("Email3OriginalEntryId");

        /// <summary>
        /// Represents the AssistantName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition AssistantName = new BrametraWrappedStringPropertyDefinition("AssistantName");

        /// <summary>
        /// Represents the Birthday property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Birthday = new BrametraDateTimePropertyDefinition("Birthday");

        /// <summary>
        /// Represents the BusinessHomePage property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BusinessHomePage = new BrametraWrappedStringPropertyDefinition("BusinessHomePage");

        /// <summary>
        /// Represents the Children property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Children = new BrametraComplexPropertyDefinition<BrametraStringList>("Children");

        /// <summary>
        /// Represents the Companies property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Companies = new BrametraComplexPropertyDefinition<BrametraStringList>("Companies");

        /// <summary>
        /// Represents the Department property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Department = new BrametraWrappedStringPropertyDefinition("Department");

        /// <summary>
        /// Represents the Generation property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Generation = new BrametraWrappedStringPropertyDefinition("Generation");

        /// <summary>
        /// Represents the InstantMessagingAddress property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition InstantMessagingAddress = new BrametraWrappedStringPropertyDefinition("InstantMessagingAddress");

        /// <summary>
        /// Represents the JobTitle property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition JobTitle = new BrametraWrappedStringPropertyDefinition("JobTitle");

        /// <summary>
        /// Represents the Manager property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Manager = new BrametraWrappedStringPropertyDefinition("Manager");

        /// <summary>
        /// Represents the Mileage property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Mileage = new BrametraWrappedStringPropertyDefinition("Mileage");

        /// <summary>
        /// Represents the OfficeLocation property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition OfficeLocation = new BrametraWrappedStringPropertyDefinition("OfficeLocation");

        /// <summary>
        /// Represents the PostalAddressIndex property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition PostalAddressIndex = new BrametraGenericPropertyDefinition<BrametraPhysicalAddressIndex>("PostalAddressIndex");

        /// <summary>
        /// Represents the Profession property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Profession = new BrametraWrappedStringPropertyDefinition("Profession");

        /// <summary>
        /// Represents the SpouseName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition SpouseName = new BrametraWrappedStringPropertyDefinition("SpouseName");

        /// <summary>
        /// Represents the Surname property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Surname = new BrametraWrappedStringPropertyDefinition("Surname");

        /// <summary>
        /// Represents the WeddingAnniversary property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition WeddingAnniversary = new BrametraDateTimePropertyDefinition("WeddingAnniversary");

        /// <summary>
        /// Represents the HasPicture property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition HasPicture = new BrametraBoolPropertyDefinition("HasPicture");

        /// <summary>
        /// Represents the AssistantPhone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition AssistantPhone = new BrametraWrappedStringPropertyDefinition("AssistantPhone");

        /// <summary>
        /// Represents the BusinessFax property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BusinessFax = new BrametraWrappedStringPropertyDefinition("BusinessFax");

        /// <summary>
        /// Represents the BusinessPhone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BusinessPhone = new BrametraWrappedStringPropertyDefinition("BusinessPhone");

        /// <summary>
        /// Represents the BusinessPhone2 property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BusinessPhone2 = new BrametraWrappedStringPropertyDefinition("BusinessPhone2");

        /// <summary>
        /// Represents the Callback property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Callback = new BrametraWrappedStringPropertyDefinition("Callback");

        /// <summary>
        /// Represents the CarPhone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition CarPhone = new BrametraWrappedStringPropertyDefinition("CarPhone");

        /// <summary>
        /// Represents the CompanyMainPhone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition CompanyMainPhone = new BrametraWrappedStringPropertyDefinition("CompanyMainPhone");

        /// <summary>
        /// Represents the HomeFax property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition HomeFax = new BrametraWrappedStringPropertyDefinition("HomeFax");

        /// <summary>
        /// Represents the HomePhone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition HomePhone = new BrametraWrappedStringPropertyDefinition("HomePhone");

        /// <summary>
        /// Represents the HomePhone2 property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition HomePhone2 = new BrametraWrappedStringPropertyDefinition("HomePhone2");

        /// <summary>
        /// Represents the Isdn property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Isdn = new BrametraWrappedStringPropertyDefinition("Isdn");

        /// <summary>
        /// Represents the MobilePhone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition MobilePhone = new BrametraWrappedStringPropertyDefinition("MobilePhone");

        /// <summary>
        /// Represents the PrimaryFax property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition PrimaryFax = new BrametraWrappedStringPropertyDefinition("PrimaryFax");

        /// <summary>
        /// Represents the OtherTelephone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition OtherTelephone = new BrametraWrappedStringPropertyDefinition("OtherTelephone");

        /// <summary>
        /// Represents the Pager property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Pager = new BrametraWrappedStringPropertyDefinition("Pager");

        /// <summary>
        /// Represents the PrimaryPhone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition PrimaryPhone = new BrametraWrappedStringPropertyDefinition("PrimaryPhone");

        /// <summary>
        /// Represents the RadioPhone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition RadioPhone = new BrametraWrappedStringPropertyDefinition("RadioPhone");

        /// <summary>
        /// Represents the Telex property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Telex = new BrametraWrappedStringPropertyDefinition("Telex");

        /// <summary>
        /// Represents the TtyTddPhone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition TtyTddPhone = new BrametraWrappedStringPropertyDefinition("TtyTddPhone");

        /// <summary>
        /// Represents the BusinessAddress property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BusinessAddress = new BrametraWrappedStringPropertyDefinition("BusinessAddress");

        /// <summary>
        /// Represents the BusinessAddressStreet property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BusinessAddressStreet = new BrametraWrappedStringPropertyDefinition("BusinessAddressStreet");

        /// <summary>
        /// Represents the BusinessAddressCity property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BusinessAddressCity = new BrametraWrappedStringPropertyDefinition("BusinessAddressCity");

        /// <summary>
        /// Represents the BusinessAddressState property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BusinessAddressState = new BrametraWrappedStringPropertyDefinition("BusinessAddressState");

        /// <summary>
        /// Represents the BusinessAddressCountryOrRegion property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BusinessAddressCountryOrRegion = new BrametraWrappedStringPropertyDefinition("BusinessAddressCountryOrRegion");

        /// <summary>
        /// Represents the BusinessAddressPostalCode property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BusinessAddressPostalCode = new BrametraWrappedStringPropertyDefinition("BusinessAddressPostalCode");

        /// <summary>
        /// Represents the HomeAddress property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition HomeAddress = new BrametraWrappedStringPropertyDefinition("HomeAddress");

        /// <summary>
        /// Represents the HomeAddressStreet property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition HomeAddressStreet = new BrametraWrappedStringPropertyDefinition("HomeAddressStreet");

        /// <summary>
        /// Represents the HomeAddressCity property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition HomeAddressCity = new BrametraWrappedStringPropertyDefinition("HomeAddressCity");

        /// <summary>
        /// Represents the HomeAddressState property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition HomeAddressState = new BrametraWrappedStringPropertyDefinition("HomeAddressState");

        /// <summary>
        /// Represents the HomeAddressCountryOrRegion property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition HomeAddressCountryOrRegion = new BrametraWrappedStringPropertyDefinition("HomeAddressCountryOrRegion");

        /// <summary>
        /// Represents the HomeAddressPostalCode property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition HomeAddressPostalCode = new BrametraWrappedStringPropertyDefinition("HomeAddressPostalCode");

        /// <summary>
        /// Represents the OtherAddress property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition OtherAddress = new BrametraWrappedStringPropertyDefinition("OtherAddress");

        /// <summary>
        /// Represents the OtherAddressStreet property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition OtherAddressStreet = new BrametraWrappedStringPropertyDefinition("OtherAddressStreet");

        /// <summary>
        /// Represents the OtherAddressCity property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition OtherAddressCity = new BrametraWrappedStringPropertyDefinition("OtherAddressCity");

        /// <summary>
        /// Represents the OtherAddressState property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition OtherAddressState = new BrametraWrappedStringPropertyDefinition("OtherAddressState");

        /// <summary>
        /// Represents the OtherAddressCountryOrRegion property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition OtherAddressCountryOrRegion = new BrametraWrappedStringPropertyDefinition("OtherAddressCountryOrRegion");

        /// <summary>
        /// Represents the OtherAddressPostalCode property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition OtherAddressPostalCode = new BrametraWrappedStringPropertyDefinition("OtherAddressPostalCode");

        /// <summary>
        /// Represents the BusinessCardDisplayDefinition property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BusinessCardDisplayDefinition = new BrametraBinaryPropertyDefinition<BrametraBinaryProperty>("BusinessCardDisplayDefinition");

        /// <summary>
        /// Represents the FreeBusyLocation property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition FreeBusyLocation = new BrametraWrappedStringPropertyDefinition("FreeBusyLocation");

        #endregion

        /// <summary>
        /// Represents an instance of the schema, and is used to optimize performance of BrametraServiceObject.LoadProperties().
        /// </summary>
        public static readonly BrametraContactSchema Instance = new BrametraContactSchema();

        /// <summary>
        /// Initializes a new instance of the contact schema.
        /// </summary>
        internal BrametraContactSchema()
        {
        }

        /// <summary>
        /// Registers the properties.
        /// </summary>
        internal override void RegisterProperties()
        {
            // Calling the base first registers everything from BrametraItemSchema, and through it
            // BrametraServiceObjectSchema, before the contact fields. This method overrides the
            // item version, so dropping the call would leave a contact schema with none of the
            // item properties such as Id, Subject or Body.
            base.RegisterProperties();

            // From here on, properties are registered in the same order they are declared above.
            // FileUnder is a wrapped string; the display and name fields that follow use the same
            // definition type.
            this.RegisterProperty(FileUnder);
            RegisterProperty(FileUnderId);
            // DisplayNamePrefix, DisplayName, GivenName, Initials and MiddleName are separate
            // definitions. The schema does not derive one from another, so each is read and
            // written on its own.
            RegisterProperty(DisplayNamePrefix);
            RegisterProperty(DisplayName);
            RegisterProperty(GivenName);
            RegisterProperty(Initials);
            RegisterProperty(MiddleName);
            // The field is named NickName, but the definition was created with the name "Nickname"
            // with a lower-case n. Anything that matches this property by its name string must use
            // that spelling.
            RegisterProperty(NickName);
            RegisterProperty(CompanyName);
            // The three e-mail slots use the same five-part layout: display name, address type,
            // address, original display name and original entry id. Keep the parts in this order
            // when adding or changing one slot, so the three stay alike.
            RegisterProperty(Email1DisplayName);
            // Each AddressType is a plain BrametraStringPropertyDefinition, while the other text
            // parts of the slot are wrapped strings. A new slot should copy this mix of definition
            // types rather than make every part wrapped.
            RegisterProperty(Email1AddressType);
            RegisterProperty(Email1EmailAddress);
            RegisterProperty(Email1OriginalDisplayName);
            // Each OriginalEntryId is a binary definition over BrametraBinaryProperty, the same
            // kind used for SearchKey and ChangeKey in the item schema, not a string.
            RegisterProperty(Email1OriginalEntryId);
            // This is the second slot, with the same five parts and definition types as the first.
            RegisterProperty(Email2DisplayName);
            RegisterProperty(Email2AddressType);
            RegisterProperty(Email2EmailAddress);
            RegisterProperty(Email2OriginalDisplayName);
            RegisterProperty(Email2OriginalEntryId);
            // This is the third and last slot. There are no Email4 definitions, so these three are
            // the only e-mail slots a contact carries.
            RegisterProperty(Email3DisplayName);
            RegisterProperty(Email3AddressType);
            RegisterProperty(Email3EmailAddress);
            RegisterProperty(Email3OriginalDisplayName);
            RegisterProperty(Email3OriginalEntryId);
            RegisterProperty(AssistantName);
            // Birthday, and WeddingAnniversary further down, use the date definition without an
            // isNullable argument. The task dates in the item schema pass isNullable = true.
            RegisterProperty(Birthday);
            RegisterProperty(BusinessHomePage);
            // Children and Companies are multi-valued BrametraStringList properties, the same type
            // as Categories on items. They are not single wrapped strings, so callers get and set
            // a list.
            RegisterProperty(Children);
            RegisterProperty(Companies);
            RegisterProperty(Department);
            RegisterProperty(Generation);
            RegisterProperty(InstantMessagingAddress);
            RegisterProperty(JobTitle);
            RegisterProperty(Manager);
            RegisterProperty(Mileage);
            RegisterProperty(OfficeLocation);
            // PostalAddressIndex is typed as BrametraPhysicalAddressIndex, not as a string. It
            // sits apart from the business, home and other address blocks registered further down.
            RegisterProperty(PostalAddressIndex);
            RegisterProperty(Profession);
            RegisterProperty(SpouseName);
            RegisterProperty(Surname);
            RegisterProperty(WeddingAnniversary);
            // HasPicture is a bool without the isNullable argument, unlike TaskComplete in the
            // item schema, which is created with isNullable = true.
            RegisterProperty(HasPicture);
            // The phone and fax numbers from here to TtyTddPhone are all plain wrapped strings.
            // Nothing in this schema checks their format or ties one number to another.
            RegisterProperty(AssistantPhone);
            RegisterProperty(BusinessFax);
            RegisterProperty(BusinessPhone);
            RegisterProperty(BusinessPhone2);
            RegisterProperty(Callback);
            RegisterProperty(CarPhone);
            RegisterProperty(CompanyMainPhone);
            RegisterProperty(HomeFax);
            RegisterProperty(HomePhone);
            RegisterProperty(HomePhone2);
            RegisterProperty(Isdn);
            RegisterProperty(MobilePhone);
            RegisterProperty(PrimaryFax);
            RegisterProperty(OtherTelephone);
            RegisterProperty(Pager);
            RegisterProperty(PrimaryPhone);
            RegisterProperty(RadioPhone);
            RegisterProperty(Telex);
            RegisterProperty(TtyTddPhone);
            // Each address block has a whole-address property followed by street, city, state,
            // country or region and postal code. All six are registered separately, so the schema
            // does not keep the combined value in step with its parts.
            RegisterProperty(BusinessAddress);
            RegisterProperty(BusinessAddressStreet);
            RegisterProperty(BusinessAddressCity);
            RegisterProperty(BusinessAddressState);
            RegisterProperty(BusinessAddressCountryOrRegion);
            RegisterProperty(BusinessAddressPostalCode);
            // The home block uses the same six-part layout as the business block.
            RegisterProperty(HomeAddress);
            RegisterProperty(HomeAddressStreet);
            RegisterProperty(HomeAddressCity);
            RegisterProperty(HomeAddressState);
            RegisterProperty(HomeAddressCountryOrRegion);
            RegisterProperty(HomeAddressPostalCode);
            // The other block uses the same six-part layout. Keep all three blocks identical when
            // adding a part.
            RegisterProperty(OtherAddress);
            RegisterProperty(OtherAddressStreet);
            RegisterProperty(OtherAddressCity);
            RegisterProperty(OtherAddressState);
            RegisterProperty(OtherAddressCountryOrRegion);
            RegisterProperty(OtherAddressPostalCode);
            // BusinessCardDisplayDefinition is stored as binary through BrametraBinaryProperty,
            // not as text.
            RegisterProperty(BusinessCardDisplayDefinition);
            // FreeBusyLocation is a wrapped string, the same kind as the other text fields of a
            // contact.
            RegisterProperty(FreeBusyLocation);
        }
    }
}
