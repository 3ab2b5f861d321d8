using Brametra.DataAccess.Common;
using System;

namespace Brametra.DataAccess.EDB
{
    /// <summary>
    /// Contact group read from an offline database; properties come from the property bag filled
    /// while parsing the item XML, and each getter returns null when the property was not present.
    /// </summary>
    class EdbContactGroup : EdbItem, IBrametraContactGroup
    {
        public string FileUnder
        {
            get
            {
                if (this.PropertyBag.Contains(BrametraContactGroupSchema.FileUnder))
                {
                    return (string)this.PropertyBag[BrametraContactGroupSchema.FileUnder];
                }

                return null;
            }
        }

        public string DisplayName
        {
            get
            {
                if (this.PropertyBag.Contains(BrametraContactGroupSchema.DisplayName))
                {
                    return (string)this.PropertyBag[BrametraContactGroupSchema.DisplayName];
                }

                return null;
            }

            // Setting the display name also overwrites FileUnder, so the two stay equal after any
            // assignment; setting FileUnder on its own is not possible here.
            set { this.PropertyBag[BrametraContactGroupSchema.DisplayName] = value; this.PropertyBag[BrametraContactGroupSchema.FileUnder] = value; }
        }

        public BrametraOneOffMembers OneOffMembers
        {
            get
            {
                if (this.PropertyBag.Contains(BrametraContactGroupSchema.OneOffMembers))
                {
                    return (BrametraOneOffMembers)this.PropertyBag[BrametraContactGroupSchema.OneOffMembers];
                }

                return null;
            }

            set { this.PropertyBag[BrametraContactGroupSchema.OneOffMembers] = value; }
        }
        public EdbContactGroup(EdbDataService dataService, EdbItemId itemId)
            : base(dataService, itemId)
        {

        }

    }
}
