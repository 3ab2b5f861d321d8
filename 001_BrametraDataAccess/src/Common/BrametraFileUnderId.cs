namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// How a contact is filed.
    /// </summary>
    public enum BrametraFileUnderId
    {
        /// <summary>
        /// Values follow declaration order from 0, so inserting a member shifts every member after
        /// it.
        /// </summary>
        None,
        Empty,
        DisplayName,
        Company,
        GivenName,
        Surname,
        GivenNameSpaceSurname,
        SurnameCommaGivenName,
        SurnameCommaGivenNameCompany,
        SurnameGivenName,
        SurnameGivenNameCompany,
        SurnameGivenNameMiddleSuffix,
        SurnameGivenNameSuffix,
        SurnameSpaceGivenName,
        SurnameSpaceGivenNameCompany,
        CompanySurnameCommaGivenName,
        CompanySurnameGivenName,
        CompanySurnameSpaceGivenName
    }
}
