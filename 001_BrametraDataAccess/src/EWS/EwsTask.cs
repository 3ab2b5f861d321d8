using System;
using System.Linq;
using Brametra.DataAccess.Common;
using Microsoft.Exchange.WebServices.Data;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Represents a task item.
    /// </summary>
    internal class EwsTask : EwsItem, IBrametraTask
    {
        /// <summary>
        /// Null means the actual work was not loaded or set.
        /// </summary>
        public int? ActualWork
        {
            get
            {
                if(!this.PropertyBag.Contains(BrametraTaskSchema.ActualWork))
                {
                    return null;
                }

                return (int?)this.PropertyBag[BrametraTaskSchema.ActualWork];
            }
            set
            {
                this.PropertyBag[BrametraTaskSchema.ActualWork] = value;
            }
        }

        public string BillingInformation
        {
            get
            {
                if (!this.PropertyBag.Contains(BrametraTaskSchema.BillingInformation))
                {
                    return null;
                }

                return (string)this.PropertyBag[BrametraTaskSchema.BillingInformation];
            }
            set
            {
                this.PropertyBag[BrametraTaskSchema.BillingInformation] = value;
            }
        }

        public int ChangeCount
        {
            get
            {
                // An absent change count reads as 0.
                if (!this.PropertyBag.Contains(BrametraTaskSchema.ChangeCount))
                {
                    return 0;
                }

                return (int)this.PropertyBag[BrametraTaskSchema.ChangeCount];
            }
            set
            {
                this.PropertyBag[BrametraTaskSchema.ChangeCount] = value;
            }
        }

        /// <summary>
        /// Created lazily: the first read stores an empty list in the bag, so reading alone adds an
        /// entry and later reads return that same list.
        /// </summary>
        public BrametraStringList Companies
        {
            get
            {
                if (!this.PropertyBag.Contains(BrametraTaskSchema.Companies))
                {
                    this.PropertyBag[BrametraTaskSchema.Companies] = new BrametraStringList();
                }

                return (BrametraStringList)this.PropertyBag[BrametraTaskSchema.Companies];
            }
        }

        public BrametraTaskMode? TaskMode
        {
            get
            {
                if(!this.PropertyBag.Contains(BrametraTaskSchema.TaskMode))                
                {
                    return null;
                }

                return (BrametraTaskMode?)this.PropertyBag[BrametraTaskSchema.TaskMode];
            }
            set
            {
                this.PropertyBag[BrametraTaskSchema.TaskMode] = value;
            }
        }

        /// <summary>
        /// Absent reads as false.
        /// </summary>
        public bool IsRecurring
        {
            get
            {
                if(!this.PropertyBag.Contains(BrametraTaskSchema.IsRecurring))
                {
                    return false;
                }

                return (bool)this.PropertyBag[BrametraTaskSchema.IsRecurring];
            }
            set
            {
                this.PropertyBag[BrametraTaskSchema.IsRecurring] = value;
            }
        }

        public bool? IsTeamTask
        {
            get
            {
                if(!this.PropertyBag.Contains(BrametraTaskSchema.IsTeamTask))
                {
                    return null;
                }

                return (bool?)this.PropertyBag[BrametraTaskSchema.IsTeamTask];
            }
            set
            {
                this.PropertyBag[BrametraTaskSchema.IsTeamTask] = value;
            }
        }

        public string Mileage
        {
            get
            {
                if(!this.PropertyBag.Contains(BrametraTaskSchema.Mileage))
                {
                    return null;
                }

                return (string)this.PropertyBag[BrametraTaskSchema.Mileage];
            }
            set
            {
                this.PropertyBag[BrametraTaskSchema.Mileage] = value;
            }
        }

        public string Owner
        {
            get
            {
                if(!this.PropertyBag.Contains(BrametraTaskSchema.Owner))
                {
                    return null;
                }

                return (string)this.PropertyBag[BrametraTaskSchema.Owner];
            }
            set
            {
                this.PropertyBag[BrametraTaskSchema.Owner] = value;
            }
        }

        public int? TotalWork
        {
            get
            {
                if(!this.PropertyBag.Contains(BrametraTaskSchema.TotalWork))
                {
                    return null;
                }

                return (int?)this.PropertyBag[BrametraTaskSchema.TotalWork];
            }
            set
            {
                this.PropertyBag[BrametraTaskSchema.TotalWork] = value;
            }
        }

        /// <summary>
        /// Null unless recurrence data was set or parsed from the server item's extended
        /// properties.
        /// </summary>
        public BrametraRecurrencePattern TaskRecurrence
        {
            get
            {
                if(!this.PropertyBag.Contains(BrametraTaskSchema.TaskRecurrence))
                {
                    return null;
                }

                return (BrametraRecurrencePattern)this.PropertyBag[BrametraTaskSchema.TaskRecurrence];
            }
            set
            {
                this.PropertyBag[BrametraTaskSchema.TaskRecurrence] = value;
            }
        }

        public EwsTask(EwsDataService dataService)
            : base(dataService)
        {
        }

        /// <summary>
        /// Scans the server item's extended properties to build the recurrence pattern the base
        /// wrapper does not carry.
        /// </summary>
        public EwsTask(EwsDataService dataService, Microsoft.Exchange.WebServices.Data.Task task)
            : base(dataService, task)
        {
            foreach(ExtendedProperty ep in task.ExtendedProperties)
            {
                // A task property may be identified either by its property set GUID or by the
                // library's built-in task set, so both are checked.
                if((ep.PropertyDefinition.PropertySetId.HasValue && ep.PropertyDefinition.PropertySetId.Value == PropertySets.PSETID_Task) 
                    || 
                    (ep.PropertyDefinition.PropertySet.HasValue && ep.PropertyDefinition.PropertySet.Value == DefaultExtendedPropertySet.Task))
                {
                    // Properties named by string have no numeric id and are skipped.
                    if (!ep.PropertyDefinition.Id.HasValue)
                    {
                        continue;
                    }

                    // Only this id is read; its value is taken as a byte array and parsed into the
                    // recurrence pattern. Other task properties are ignored here.
                    if (ep.PropertyDefinition.Id.Value == 0x8116)
                    {
                        // Recurrence
                        this.PropertyBag[BrametraTaskSchema.TaskRecurrence] = new BrametraRecurrencePattern((byte[])ep.Value);
                    }
                }
            }
        }
    }
}
