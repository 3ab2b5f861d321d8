using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EDB
{
	using System;

	/// <summary>
	/// Meeting request whose unset values read as defaults: an empty meeting type, free busy
	/// status, false flags and null for times, place and time zones.
	/// </summary>
	internal class EdbMeetingRequest : EdbMeetingMessage, IBrametraMeetingRequest
	{
		public BrametraMeetingType MeetingType
		{
			get
			{
				if (!PropertyBag.Contains(BrametraMeetingRequestSchema.MeetingType))
				{
					return BrametraMeetingType.mtgEmpty;
				}
				return (BrametraMeetingType)PropertyBag[BrametraMeetingRequestSchema.MeetingType];
			}
			set
			{
				PropertyBag[BrametraMeetingRequestSchema.MeetingType] = value;
			}
		}

		/// <summary>
		/// Missing busy values read as free, so an unset value cannot be told apart from one stored
		/// as free.
		/// </summary>
		public BrametraBusyStatus IntendedBusyStatus
		{
			get
			{
				if (!PropertyBag.Contains(BrametraMeetingRequestSchema.IntendedBusyStatus))
				{
					return BrametraBusyStatus.olFree;
				}
				return (BrametraBusyStatus)PropertyBag[BrametraMeetingRequestSchema.IntendedBusyStatus];
			}
			set
			{
				PropertyBag[BrametraMeetingRequestSchema.IntendedBusyStatus] = value;
			}
		}
		
		/// <summary>
		/// Stored as DateTime? so a value set to null reads back as null, the same as an unset one.
		/// </summary>
		public DateTime? Start
		{
			get
			{
				if (!PropertyBag.Contains(BrametraMeetingRequestSchema.Start))
				{
					return null;
				}

				return (DateTime?)PropertyBag[BrametraMeetingRequestSchema.Start];
			}
			set
			{
				PropertyBag[BrametraMeetingRequestSchema.Start] = value;
			}
		}

		public DateTime? End
		{
			get
			{
				if (!PropertyBag.Contains(BrametraMeetingRequestSchema.End))
				{
					return null;
				}

				return (DateTime?)PropertyBag[BrametraMeetingRequestSchema.End];
			}
			set
			{
				PropertyBag[BrametraMeetingRequestSchema.End] = value;
			}
		}

		/// <summary>
		/// A missing flag reads as false; a stored non-bool value throws on the cast.
		/// </summary>
		public bool IsAllDayEvent
		{
			get
			{
				return (PropertyBag.Contains(BrametraMeetingRequestSchema.IsAllDayEvent)
					&& (bool)PropertyBag[BrametraMeetingRequestSchema.IsAllDayEvent]);
			}
			set
			{
				PropertyBag[BrametraMeetingRequestSchema.IsAllDayEvent] = value;
			}
		}

		public BrametraBusyStatus BusyStatus
		{
			get
			{
				if (PropertyBag.Contains(BrametraMeetingRequestSchema.BusyStatus))
				{
					return (BrametraBusyStatus)PropertyBag[BrametraMeetingRequestSchema.BusyStatus];
				}
				return BrametraBusyStatus.olFree;
			}
			set
			{
				PropertyBag[BrametraMeetingRequestSchema.BusyStatus] = value;
			}
		}

		public string Location
		{
			get
			{
				if (PropertyBag.Contains(BrametraMeetingRequestSchema.Location))
				{
					return (string)PropertyBag[BrametraMeetingRequestSchema.Location];
				}				
				return null;
			}
			set
			{
				PropertyBag[BrametraMeetingRequestSchema.Location] = value;
			}
		}

		/// <summary>
		/// Recurring and IsRecurring are separate keys and are never kept in step.
		/// </summary>
		public bool Recurring
		{
			get
			{
				return (PropertyBag.Contains(BrametraMeetingRequestSchema.Recurring)
					&& (bool)PropertyBag[BrametraMeetingRequestSchema.Recurring]);
			}
			set
			{
				PropertyBag[BrametraMeetingRequestSchema.Recurring] = value;
			}
		}

		public bool IsRecurring
		{
			get
			{
				return (PropertyBag.Contains(BrametraMeetingRequestSchema.IsRecurring)
					&& (bool)PropertyBag[BrametraMeetingRequestSchema.IsRecurring]);
			}
			set
			{
				PropertyBag[BrametraMeetingRequestSchema.IsRecurring] = value;
			}
		}

		public BrametraTimeZoneDefinition StartTimeZone
		{
			get
			{
				if (PropertyBag.Contains(BrametraMeetingRequestSchema.StartTimeZone))
				{
					return (BrametraTimeZoneDefinition)PropertyBag[BrametraMeetingRequestSchema.StartTimeZone];
				}

				return null;
			}
			set
			{
				PropertyBag[BrametraMeetingRequestSchema.StartTimeZone] = value;
			}
		}

		public BrametraTimeZoneDefinition EndTimeZone
		{
			get
			{
				if (PropertyBag.Contains(BrametraMeetingRequestSchema.EndTimeZone))
				{
					return (BrametraTimeZoneDefinition)PropertyBag[BrametraMeetingRequestSchema.EndTimeZone];
				}

				return null;
			}
			set
			{
				PropertyBag[BrametraMeetingRequestSchema.EndTimeZone] = value;
			}
		}

		public EdbMeetingRequest(EdbDataService dataService, EdbItemId itemId) : base(dataService, itemId)
		{
			// Item class is set at construction so a new request is marked as a meeting request
			// before any properties are loaded.
			ItemClass = "IPM.Schedule.Meeting.Request";
		}
	}
}
