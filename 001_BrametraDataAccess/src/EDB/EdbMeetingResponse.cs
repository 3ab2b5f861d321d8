using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EDB
{
	using System;

	/// <summary>
	/// Meeting response with the same defaults as a request, read from the response schema keys.
	/// </summary>
	internal class EdbMeetingResponse : EdbMeetingMessage, IBrametraMeetingResponse
	{
		public DateTime? Start
		{
			get
			{
				if (!PropertyBag.Contains(BrametraMeetingResponseSchema.Start))
				{
					return null;
				}

				return (DateTime?)PropertyBag[BrametraMeetingResponseSchema.Start];
			}
			set
			{
				PropertyBag[BrametraMeetingResponseSchema.Start] = value;
			}
		}

		public DateTime? End
		{
			get
			{
				if (!PropertyBag.Contains(BrametraMeetingResponseSchema.End))
				{
					return null;
				}

				return (DateTime?)PropertyBag[BrametraMeetingResponseSchema.End];
			}
			set
			{
				PropertyBag[BrametraMeetingResponseSchema.End] = value;
			}
		}

		public bool IsAllDayEvent
		{
			get
			{
				return (PropertyBag.Contains(BrametraMeetingResponseSchema.IsAllDayEvent)
					&& (bool)PropertyBag[BrametraMeetingResponseSchema.IsAllDayEvent]);
			}
			set
			{
				PropertyBag[BrametraMeetingResponseSchema.IsAllDayEvent] = value;
			}
		}

		/// <summary>
		/// Unset busy status reads as free.
		/// </summary>
		public BrametraBusyStatus BusyStatus
		{
			get
			{
				if (PropertyBag.Contains(BrametraMeetingResponseSchema.BusyStatus))
				{
					return (BrametraBusyStatus)PropertyBag[BrametraMeetingResponseSchema.BusyStatus];
				}
				return BrametraBusyStatus.olFree;
			}
			set
			{
				PropertyBag[BrametraMeetingResponseSchema.BusyStatus] = value;
			}
		}

		public string Location
		{
			get
			{
				if (PropertyBag.Contains(BrametraMeetingResponseSchema.Location))
				{
					return (string)PropertyBag[BrametraMeetingResponseSchema.Location];
				}
				return null;
			}
			set
			{
				PropertyBag[BrametraMeetingResponseSchema.Location] = value;
			}
		}

		/// <summary>
		/// Recurring and IsRecurring are stored separately; setting one leaves the other unchanged.
		/// </summary>
		public bool Recurring
		{
			get
			{
				return (PropertyBag.Contains(BrametraMeetingResponseSchema.Recurring)
					&& (bool)PropertyBag[BrametraMeetingResponseSchema.Recurring]);
			}
			set
			{
				PropertyBag[BrametraMeetingResponseSchema.Recurring] = value;
			}
		}

		public bool IsRecurring
		{
			get
			{
				return (PropertyBag.Contains(BrametraMeetingResponseSchema.IsRecurring)
					&& (bool)PropertyBag[BrametraMeetingResponseSchema.IsRecurring]);
			}
			set
			{
				PropertyBag[BrametraMeetingResponseSchema.IsRecurring] = value;
			}
		}

		public BrametraTimeZoneDefinition StartTimeZone
		{
			get
			{
				if (PropertyBag.Contains(BrametraMeetingResponseSchema.StartTimeZone))
				{
					return (BrametraTimeZoneDefinition)PropertyBag[BrametraMeetingResponseSchema.StartTimeZone];
				}

				return null;
			}
			set
			{
				PropertyBag[BrametraMeetingResponseSchema.StartTimeZone] = value;
			}
		}

		public BrametraTimeZoneDefinition EndTimeZone
		{
			get
			{
				if (PropertyBag.Contains(BrametraMeetingResponseSchema.EndTimeZone))
				{
					return (BrametraTimeZoneDefinition)PropertyBag[BrametraMeetingResponseSchema.EndTimeZone];
				}

				return null;
			}
			set
			{
				PropertyBag[BrametraMeetingResponseSchema.EndTimeZone] = value;
			}
		}

		public EdbMeetingResponse(EdbDataService dataService, EdbItemId itemId) : base(dataService, itemId) {}
	}
}
