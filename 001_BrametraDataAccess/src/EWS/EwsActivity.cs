using System;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// An email message that also exposes activity log fields stored in its property bag.
    /// </summary>
    internal class EwsActivity : EwsEmailMessage, IBrametraActivity
    {
        /// <summary>
        /// Each log property returns null when the property bag does not hold it, so a missing
        /// value cannot be told apart from a stored null.
        /// </summary>
        public string LogType
        {
            get
            {
                if (PropertyBag.Contains(BrametraActivitySchema.LogType))
                    return (string)PropertyBag[BrametraActivitySchema.LogType];
                return null;
            }
            set { PropertyBag[BrametraActivitySchema.LogType] = value; }
        }

        public string LogTypeDesc
        {
            get
            {
                if (PropertyBag.Contains(BrametraActivitySchema.LogTypeDesc))
                    return (string)PropertyBag[BrametraActivitySchema.LogTypeDesc];
                return null;
            }
            set { PropertyBag[BrametraActivitySchema.LogTypeDesc] = value; }
        }

        public DateTime? LogStart
        {
            get
            {
                if (PropertyBag.Contains(BrametraActivitySchema.LogStart))
                    return (DateTime?)PropertyBag[BrametraActivitySchema.LogStart];
                return null;
            }
            set { PropertyBag[BrametraActivitySchema.LogStart] = value; }
        }

        public DateTime? LogEnd
        {
            get
            {
                if (PropertyBag.Contains(BrametraActivitySchema.LogEnd))
                    return (DateTime?)PropertyBag[BrametraActivitySchema.LogEnd];
                return null;
            }
            set { PropertyBag[BrametraActivitySchema.LogEnd] = value; }
        }

        public int? LogDuration
        {
            get
            {
                if (PropertyBag.Contains(BrametraActivitySchema.LogDuration))
                    return (int?)PropertyBag[BrametraActivitySchema.LogDuration];
                return null;
            }
            set { PropertyBag[BrametraActivitySchema.LogDuration] = value; }
        }

        public EwsActivity(EwsDataService dataService)
            : base(dataService)
        {
        }

        public EwsActivity(EwsDataService dataService, EmailMessage email)
            : base(dataService, email)
        {
        }
    }
}
