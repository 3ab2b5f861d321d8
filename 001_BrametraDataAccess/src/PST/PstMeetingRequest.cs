using System;

namespace Brametra.DataAccess.PST
{
	using Brametra.DataAccess.Common;

	/// <summary>
	/// Represents a the request a of meeting.
	/// </summary>
	internal class PstMeetingRequest : PstMeetingMessage, IBrametraMeetingRequest
	{
		/// <summary>
		/// Gets or sets the meeting type
		/// * NameDescription
		/// * 0x00260003 PR_Message_Flags
		/// * 0x0000823A PidLidFInvited
		/// * 0x00008229 PidLidiOwnerCriticalChange
		/// * 0x00008217 PidLidAppointmentSequenceNumber
		/// </summary>
		public BrametraMeetingType MeetingType
		{
			get
			{
				// A missing meeting type reads as mtgEmpty, not null.
				return PropertyBag.Contains(BrametraMeetingRequestSchema.MeetingType)
					? (BrametraMeetingType) PropertyBag[BrametraMeetingRequestSchema.MeetingType]
					: BrametraMeetingType.mtgEmpty;
			}
			set { PropertyBag[BrametraMeetingRequestSchema.MeetingType] = value; }
		}

		/// <summary>
		/// Gets or sets the business status that the meeting organizer wants the attendees to use when viewing the time 
		/// allotted for the meeting on the Free/Busy information sheet.
		/// the time will appear as when free/busy information is viewed by others.
		/// PidLidIntendedBusyStatus.
		/// </summary>
		public BrametraBusyStatus IntendedBusyStatus
		{
			get
			{
				// A missing busy status reads as olFree, so an unset value and an explicit free
				// cannot be told apart.
				return PropertyBag.Contains(BrametraMeetingRequestSchema.IntendedBusyStatus)
					? (BrametraBusyStatus) PropertyBag[BrametraMeetingRequestSchema.IntendedBusyStatus]
					: BrametraBusyStatus.olFree;
			}
			set { PropertyBag[BrametraMeetingRequestSchema.IntendedBusyStatus] = value; }
		}

		/// <summary>
		/// StartWhole Gets or sets the start date and time of the appointment.
		/// PidLidAppointmentStartWhole
		/// </summary>
		public DateTime? Start
		{
			get
			{
				// Nullable: a missing start reads as null, never DateTime.MinValue.
				return PropertyBag.Contains(BrametraMeetingRequestSchema.Start)
					? (DateTime?) PropertyBag[BrametraMeetingRequestSchema.Start]
					: null;
			}
			set { PropertyBag[BrametraMeetingRequestSchema.Start] = value; }
		}

		/// <summary> 
		/// Gets or sets the end date and time of the appointment.
		/// PidLidAppointmentEndWhole
		/// </summary>
		public DateTime? End
		{
			get
			{
				return PropertyBag.Contains(BrametraMeetingRequestSchema.End)
					? (DateTime?) PropertyBag[BrametraMeetingRequestSchema.End]
					: null;
			}
			set { PropertyBag[BrametraMeetingRequestSchema.End] = value; }
		}

		/// <summary>
		///  Gets or sets a value indicating whether an appointment lasts all day.
		/// PidLidAppointmentSubType
		/// </summary>
		public bool IsAllDayEvent
		{
			get
			{
				// The short-circuit makes a missing flag read as false without unboxing.
				return PropertyBag.Contains(BrametraMeetingRequestSchema.IsAllDayEvent) &&
				       (bool) PropertyBag[BrametraMeetingRequestSchema.IsAllDayEvent];
			}
			set { PropertyBag[BrametraMeetingRequestSchema.IsAllDayEvent] = value; }
		}

		/// <summary>
		/// Gets or sets the meeting organizer's busy status.
		/// PidLidBusyStatus
		/// </summary>
		public BrametraBusyStatus BusyStatus
		{
			get
			{
				return PropertyBag.Contains(BrametraMeetingRequestSchema.BusyStatus)
					? (BrametraBusyStatus) PropertyBag[BrametraMeetingRequestSchema.BusyStatus]
					: BrametraBusyStatus.olFree;
			}
			set { PropertyBag[BrametraMeetingRequestSchema.BusyStatus] = value; }
		}

		/// <summary>
		/// Gets or sets the location for the event.
		/// PidLidLocation
		/// </summary>
		public string Location
		{
			get
			{
				return PropertyBag.Contains(BrametraMeetingRequestSchema.Location)
					? (string) PropertyBag[BrametraMeetingRequestSchema.Location]
					: null;
			}
			set { PropertyBag[BrametraMeetingRequestSchema.Location] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this appointment is recurring.
		/// PidLidRecurring
		/// </summary>
		public bool Recurring
		{
			get
			{
				// Recurring and IsRecurring are separate bag keys and are never kept in step here.
				return PropertyBag.Contains(BrametraMeetingRequestSchema.Recurring) &&
				       (bool) PropertyBag[BrametraMeetingRequestSchema.Recurring];
			}
			set { PropertyBag[BrametraMeetingRequestSchema.Recurring] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating if an instance is a recurring appointment or recurring meeting.
		/// PidLidAppointmentRecur, ApptRecur BLOB, 
		/// </summary>
		public bool IsRecurring
		{
			get
			{
				return PropertyBag.Contains(BrametraMeetingRequestSchema.IsRecurring) &&
				       (bool) PropertyBag[BrametraMeetingRequestSchema.IsRecurring];
			}
			set { PropertyBag[BrametraMeetingRequestSchema.IsRecurring] = value; }
		}


		/// <summary>
		/// Gets or sets a TimeZoneDefinition that accurately represents the 
		/// time zone of the current Appointment.Start property.
		/// PidLidAppointmentTimeZoneDefinitionStartDisplay, for the time zone where the event originally occurs
		/// PidLidTimeZoneStruct, time zone for the viewing client
		/// </summary>
		public BrametraTimeZoneDefinition StartTimeZone
		{
			get
			{
				// A missing time zone reads as null; the stored value must already be a
				// BrametraTimeZoneDefinition or the cast fails.
				return PropertyBag.Contains(BrametraMeetingRequestSchema.StartTimeZone)
					? (BrametraTimeZoneDefinition) PropertyBag[BrametraMeetingRequestSchema.StartTimeZone]
					: null;
			}
			set { PropertyBag[BrametraMeetingRequestSchema.StartTimeZone] = value; }
		}

		/// <summary>
		/// PidLidAppointmentTimeZoneDefinitionEndDisplay, for the time zone where the event originally occurs
		/// Gets or sets a TimeZoneDefinition that accurately represents the time zone of the current Appointment.End property.
		/// </summary>
		public BrametraTimeZoneDefinition EndTimeZone
		{
			get
			{
				return PropertyBag.Contains(BrametraMeetingRequestSchema.EndTimeZone)
					? (BrametraTimeZoneDefinition) PropertyBag[BrametraMeetingRequestSchema.EndTimeZone]
					: null;
			}
			set { PropertyBag[BrametraMeetingRequestSchema.EndTimeZone] = value; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dataService"></param>
		/// <param name="itemId"></param>
		public PstMeetingRequest(PstDataService dataService, PstItemId itemId) : base(dataService, itemId)
		{
			// Every request starts with this item class, set after the base constructors have run.
			ItemClass = "IPM.Schedule.Meeting.Request";
		}
	}

}
