using Brametra.DataAccess.Common;

using System;

namespace Brametra.DataAccess.PST {
    /// <summary>
    /// Contact group item; each property reads from the item's property bag and returns null when
    /// the property is absent.
    /// </summary>
    internal class PstContactGroup : PstItem, IBrametraContactGroup {
        public string FileUnder {
            get {
                if (PropertyBag.Contains(BrametraContactGroupSchema.FileUnder)) {
                    return (string) PropertyBag[BrametraContactGroupSchema.FileUnder];
                }
                return null;
            }
        }
        
        public string DisplayName {
            get {
                if (PropertyBag.Contains(BrametraContactGroupSchema.DisplayName)) {
                    return (string) PropertyBag[BrametraContactGroupSchema.DisplayName];
                }
                return null;
            }
            set {
                PropertyBag[BrametraContactGroupSchema.DisplayName] = value;
                // Setting the display name also overwrites FileUnder, so any filing name set
                // earlier is lost and the two stay equal; assigning null writes null to both.
                PropertyBag[BrametraContactGroupSchema.FileUnder]   = value;        
            }
        }
        
        /// <summary>
        /// Returns null, not an empty list, when the group has no one-off members stored.
        /// </summary>
        public BrametraOneOffMembers OneOffMembers {
            get {
                if (PropertyBag.Contains(BrametraContactGroupSchema.OneOffMembers)) {
                    return (BrametraOneOffMembers) PropertyBag[BrametraContactGroupSchema.OneOffMembers];
                }
                return null;
            }
            set {
                PropertyBag[BrametraContactGroupSchema.OneOffMembers] = value;
            }
        }
        
        public PstContactGroup(PstDataService dataService, PstItemId itemId) : base(dataService, itemId) {
        }
    }
}
