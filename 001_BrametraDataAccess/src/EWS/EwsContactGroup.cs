using Brametra.DataAccess.Common;
using Microsoft.Exchange.WebServices.Data;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Represents a distribution list or private list of contacts.
    /// </summary>
    class EwsContactGroup : EwsItem, IBrametraContactGroup
    {
        /// <summary>
        /// FileUnder.
        /// </summary>
        public string FileUnder
        {
            get
            {
                // FileUnder is read-only here and only changes through the DisplayName setter.
                if (PropertyBag.Contains(BrametraContactGroupSchema.FileUnder))
                {
                    return (string)PropertyBag[BrametraContactGroupSchema.FileUnder];
                }
                else
                {
                    // A property not loaded or never set reads as null rather than throwing.
                    return null;
                }
            }
        }

        /// <summary>
        /// DisplayName.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactGroupSchema.DisplayName))
                {
                    return (string)PropertyBag[BrametraContactGroupSchema.DisplayName];
                }
                else
                {
                    return null;
                }
            }

            set
            {
                PropertyBag[BrametraContactGroupSchema.DisplayName] = value;
                // The filing name always follows the display name, so the group files under the
                // same text it shows; a null display name clears both.
                PropertyBag[BrametraContactGroupSchema.FileUnder] = value;
            }
        }

        /// <summary>
        /// OneOffMembers.
        /// </summary>
        public BrametraOneOffMembers OneOffMembers
        {
            get
            {
                if (PropertyBag.Contains(BrametraContactGroupSchema.OneOffMembers))
                {
                    // The cast assumes the bag holds this key as a BrametraOneOffMembers instance.
                    return (BrametraOneOffMembers)PropertyBag[BrametraContactGroupSchema.OneOffMembers];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Assigning null stores null under the key, so the getter then returns null.
                PropertyBag[BrametraContactGroupSchema.OneOffMembers] = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EwsContactGroup"/> class.
        /// </summary>
        public EwsContactGroup(EwsDataService dataService)
            : base(dataService)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EwsContactGroup"/> class.
        /// </summary>
        /// <param name="contactGroup">The contact group.</param>
        public EwsContactGroup(EwsDataService dataService, ContactGroup contactGroup)
            : base(dataService, contactGroup)
        {
        }
    }
}
