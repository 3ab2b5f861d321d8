using System;

using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.PST
{
    /// <summary>
    /// Represents an Activity stored in a PST file.
    /// </summary>
    internal class PstActivity : PstEmailMessage, IBrametraActivity
    {
        #region Properties

        #region Properties which have strongly typed accessors

        /// <summary>
        /// Getters return null when the bag lacks the property, so an unset value reads as null.
        /// </summary>
        public string LogType
        {
            get
            {
                // Checking Contains first keeps a missing property from reaching the bag's
                // indexer.
                if (PropertyBag.Contains(BrametraActivitySchema.LogType))
                {
                    return (string)PropertyBag[BrametraActivitySchema.LogType];
                }
                else
                {
                    return null;
                }
            }

            set
            {
                // Setting null stores null in the bag rather than removing the property.
                PropertyBag[BrametraActivitySchema.LogType] = value;
            }
        }

        public string LogTypeDesc
        {
            get
            {
                if (PropertyBag.Contains(BrametraActivitySchema.LogTypeDesc))
                {
                    return (string)PropertyBag[BrametraActivitySchema.LogTypeDesc];
                }
                else
                {
                    return null;
                }
            }

            set
            {
                PropertyBag[BrametraActivitySchema.LogTypeDesc] = value;
            }
        }

        /// <summary>
        /// Start and end are nullable; null means the property is not in the bag.
        /// </summary>
        public DateTime? LogStart
        {
            get
            {
                if (PropertyBag.Contains(BrametraActivitySchema.LogStart))
                {
                    return (DateTime?)PropertyBag[BrametraActivitySchema.LogStart];
                }
                else
                {
                    return null;
                }
            }

            set
            {
                PropertyBag[BrametraActivitySchema.LogStart] = value;
            }
        }

        public DateTime? LogEnd
        {
            get
            {
                if (PropertyBag.Contains(BrametraActivitySchema.LogEnd))
                {
                    return (DateTime?)PropertyBag[BrametraActivitySchema.LogEnd];
                }
                else
                {
                    return null;
                }
            }

            set
            {
                PropertyBag[BrametraActivitySchema.LogEnd] = value;
            }
        }

        /// <summary>
        /// Duration is kept as its own stored value and is never derived from LogStart and LogEnd
        /// here.
        /// </summary>
        public int? LogDuration
        {
            get
            {
                if (PropertyBag.Contains(BrametraActivitySchema.LogDuration))
                {
                    // The cast assumes the bag holds a boxed int or null; any other stored type
                    // throws InvalidCastException.
                    return (int?)PropertyBag[BrametraActivitySchema.LogDuration];
                }
                else
                {
                    return null;
                }
            }

            set
            {
                PropertyBag[BrametraActivitySchema.LogDuration] = value;
            }
        }
        
        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PstActivity"/> class and binds it to the existing activity identified by the id.
        /// </summary>
        /// <param name="dataService">The dataService.</param>
        /// <param name="itemId">The unique activity log ID.</param>
        public PstActivity(PstDataService dataService, PstItemId itemId)
            : base(dataService, itemId)
        {
        }
        #endregion
    }
}
