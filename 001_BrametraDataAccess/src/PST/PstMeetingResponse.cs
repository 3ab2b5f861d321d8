using System;

namespace Brametra.DataAccess.PST
{
	using Brametra.DataAccess.Common;

	/// <summary>
	/// Represents a the response on a meeting request.
	/// </summary>
	internal class PstMeetingResponse : PstMeetingMessage, IBrametraMeetingResponse
	{
		/// <summary>
		///  Gets or sets the start date and time of the appointment.
		/// </summary>
		public DateTime? Start
		{
			get
			{
				// Responses keep their own schema keys, separate from the request schema, for the
				// same field names.
				return PropertyBag.Contains(BrametraMeetingResponseSchema.Start)
					? (DateTime?) PropertyBag[BrametraMeetingResponseSchema.Start]
					: null;
			}
			set { PropertyBag[BrametraMeetingResponseSchema.Start] = value; }
		}

		/// <summary>
		/// Gets or sets the end date and time of the appointment.
		/// </summary>
		public DateTime? End
		{
			get
			{
				return PropertyBag.Contains(BrametraMeetingResponseSchema.End)
					? (DateTime?) PropertyBag[BrametraMeetingResponseSchema.End]
					: null;
			}
			set { PropertyBag[BrametraMeetingResponseSchema.End] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether an appointment lasts all day. The default value is false.
		/// </summary>
		public bool IsAllDayEvent
		{
			get
			{
				return PropertyBag.Contains(BrametraMeetingResponseSchema.IsAllDayEvent) &&
				       (bool) PropertyBag[BrametraMeetingResponseSchema.IsAllDayEvent];
			}
			set { PropertyBag[BrametraMeetingResponseSchema.IsAllDayEvent] = value; }
		}

		/// <summary>
		/// Gets or sets the meeting organizer's busy status.
		/// Server 2003, Server 2007, Server 2010.
		/// </summary>
		public BrametraBusyStatus BusyStatus
		{
			get
			{
				// A missing busy status reads as olFree, as for meeting requests.
				return PropertyBag.Contains(BrametraMeetingResponseSchema.BusyStatus)
					? (BrametraBusyStatus) PropertyBag[BrametraMeetingResponseSchema.BusyStatus]
					: BrametraBusyStatus.olFree;
			}
			set { PropertyBag[BrametraMeetingResponseSchema.BusyStatus] = value; }
		}

		/// <summary>
		/// Gets or sets the location for the event. (Server 2003, Server 2007, Server 2010.)
		/// </summary>
		public string Location
		{
			get
			{
				return PropertyBag.Contains(BrametraMeetingResponseSchema.Location)
					? (string) PropertyBag[BrametraMeetingResponseSchema.Location]
					: null;
			}
			set { PropertyBag[BrametraMeetingResponseSchema.Location] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this appointment is recurring. 
		/// </summary>
		public bool Recurring
		{
			get
			{
				return PropertyBag.Contains(BrametraMeetingResponseSchema.Recurring) &&
				       (bool) PropertyBag[BrametraMeetingResponseSchema.Recurring];
			}
			set { PropertyBag[BrametraMeetingResponseSchema.Recurring] = value; }
		}

		/// <summary>
		///  Gets or sets a value indicating if an instance is a recurring appointment or recurring meeting. 
		///  PidLidAppointmentRecur
		///  ApptRecur Binary BLOB
		/// </summary>
		public bool IsRecurring
		{
			get
			{
				// A missing flag reads as false; a stored value that is not a bool makes the cast
				// throw.
				return PropertyBag.Contains(BrametraMeetingResponseSchema.IsRecurring) &&
				       (bool) PropertyBag[BrametraMeetingResponseSchema.IsRecurring];
			}
			set { PropertyBag[BrametraMeetingResponseSchema.IsRecurring] = value; }
		}


		/// <summary>
		/// Gets or sets a TimeZoneDefinition that accurately represents the time zone of the current Appointment.Start property. 
		/// PidLidAppointmentTimeZoneDefinitionStartDisplay, PidLidTimeZoneStruct
		/// </summary>
		public BrametraTimeZoneDefinition StartTimeZone
		{
			get
			{
				return PropertyBag.Contains(BrametraMeetingResponseSchema.StartTimeZone)
					? (BrametraTimeZoneDefinition) PropertyBag[BrametraMeetingResponseSchema.StartTimeZone]
					: null;
			}
			set { PropertyBag[BrametraMeetingResponseSchema.StartTimeZone] = value; }
		}

		/// <summary>
		/// Gets or sets a TimeZoneDefinition that accurately represents the time zone of the current Appointment.End property. 
		/// PidLidAppointmentTimeZoneDefinitionEndDisplay, PidLidTimeZoneStruct
		/// </summary>
		public BrametraTimeZoneDefinition EndTimeZone
		{
			get
			{
				return PropertyBag.Contains(BrametraMeetingResponseSchema.EndTimeZone)
					? (BrametraTimeZoneDefinition) PropertyBag[BrametraMeetingResponseSchema.EndTimeZone]
					: null;
			}
			set { PropertyBag[BrametraMeetingResponseSchema.EndTimeZone] = value; }
		}

		public PstMeetingResponse(PstDataService dataService, PstItemId itemId)
			: base(dataService, itemId)
		{
		}
	}

}
