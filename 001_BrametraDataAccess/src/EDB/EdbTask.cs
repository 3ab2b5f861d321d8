using Brametra.DataAccess.Common;
using System;
using System.Linq;

namespace Brametra.DataAccess.EDB
{
    /// <summary>
    /// Getters return null, 0 or false when a property is absent, so reading an unset task never
    /// throws.
    /// </summary>
    internal class EdbTask : EdbItem, IBrametraTask
    {
        public Int32? ActualWork
        {
            get
            {
                // Absent means unknown, hence null rather than 0.
                if (PropertyBag.Contains(BrametraTaskSchema.ActualWork) == false)
                    return null;

                return (Int32?)PropertyBag[BrametraTaskSchema.ActualWork];
            }

            set { PropertyBag[BrametraTaskSchema.ActualWork] = value; }
        }

        /// <summary>
        /// Absent strings read as null, never as an empty string; Mileage and Owner behave the same
        /// way.
        /// </summary>
        public String BillingInformation
        {
            get
            {
                if (PropertyBag.Contains(BrametraTaskSchema.BillingInformation) == false)
                    return null;

                return (String)PropertyBag[BrametraTaskSchema.BillingInformation];
            }

            set { PropertyBag[BrametraTaskSchema.BillingInformation] = value; }
        }

        public Int32 ChangeCount
        {
            get
            {
                // Unlike the nullable properties, a missing count reads as 0.
                if (PropertyBag.Contains(BrametraTaskSchema.ChangeCount) == false)
                    return 0;

                // This is a cast to non-nullable Int32, so a null stored under this key would
                // throw here, unlike the Int32? getters. The setter itself cannot store null.
                return (Int32)PropertyBag[BrametraTaskSchema.ChangeCount];
            }

            set { PropertyBag[BrametraTaskSchema.ChangeCount] = value; }
        }

        /// <summary>
        /// The getter writes to the bag, so even a plain read adds this key to a task that lacked
        /// it.
        /// </summary>
        public BrametraStringList Companies
        {
            get
            {
                // Read-only list created on first read and stored in the bag, so callers add
                // entries to the stored list itself.
                if (PropertyBag.Contains(BrametraTaskSchema.Companies) == false)
                    PropertyBag[BrametraTaskSchema.Companies] = new BrametraStringList();

                return (BrametraStringList)PropertyBag[BrametraTaskSchema.Companies];
            }
        }

        public BrametraTaskMode? TaskMode
        {
            get
            {
                if (PropertyBag.Contains(BrametraTaskSchema.TaskMode) == false)
                    return null;

                return (BrametraTaskMode?)PropertyBag[BrametraTaskSchema.TaskMode];
            }

            set { PropertyBag[BrametraTaskSchema.TaskMode] = value; }
        }

        public Boolean IsRecurring
        {
            get
            {
                // A missing flag reads as false, not null.
                if (PropertyBag.Contains(BrametraTaskSchema.IsRecurring) == false)
                    return false;

                return (Boolean)PropertyBag[BrametraTaskSchema.IsRecurring];
            }

            set { PropertyBag[BrametraTaskSchema.IsRecurring] = value; }
        }

        /// <summary>
        /// Nullable, unlike IsRecurring, so callers can tell an unset flag from false.
        /// </summary>
        public Boolean? IsTeamTask
        {
            get
            {
                if (PropertyBag.Contains(BrametraTaskSchema.IsTeamTask) == false)
                    return null;

                return (Boolean?)PropertyBag[BrametraTaskSchema.IsTeamTask];
            }

            set { PropertyBag[BrametraTaskSchema.IsTeamTask] = value; }
        }

        public String Mileage
        {
            get
            {
                if (PropertyBag.Contains(BrametraTaskSchema.Mileage) == false)
                    return null;

                return (String)PropertyBag[BrametraTaskSchema.Mileage];
            }

            set { PropertyBag[BrametraTaskSchema.Mileage] = value; }
        }

        public String Owner
        {
            get
            {
                if (PropertyBag.Contains(BrametraTaskSchema.Owner) == false)
                    return null;

                return (String)PropertyBag[BrametraTaskSchema.Owner];
            }

            set { PropertyBag[BrametraTaskSchema.Owner] = value; }
        }

        /// <summary>
        /// No relation to ActualWork is enforced; either one may be set without the other.
        /// </summary>
        public Int32? TotalWork
        {
            get
            {
                if (PropertyBag.Contains(BrametraTaskSchema.TotalWork) == false)
                    return null;

                return (Int32?)PropertyBag[BrametraTaskSchema.TotalWork];
            }

            set { PropertyBag[BrametraTaskSchema.TotalWork] = value; }
        }

        /// <summary>
        /// Null means no stored pattern. IsRecurring is stored separately and is never derived from
        /// this property.
        /// </summary>
        public BrametraRecurrencePattern TaskRecurrence
        {
            get
            {
                if (PropertyBag.Contains(BrametraTaskSchema.TaskRecurrence) == false)
                    return null;

                return (BrametraRecurrencePattern)PropertyBag[BrametraTaskSchema.TaskRecurrence];
            }

            set { PropertyBag[BrametraTaskSchema.TaskRecurrence] = value; }
        }

        /// <summary>
        /// Nothing is seeded here, unlike EdbStickyNote, so every getter checks Contains before
        /// casting.
        /// </summary>
        public EdbTask(EdbDataService dataService, EdbItemId itemId)
            : base(dataService, itemId)
        {
        }
    }
}
