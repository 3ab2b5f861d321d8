using System;

namespace Brametra.DataAccess.PST
{
	using Brametra.DataAccess.Common;

	/// <summary>
	/// Represents a the cancellation of a meeting.
	/// </summary>
	internal class PstMeetingCancellation : PstMeetingMessage, IBrametraMeetingCancellation
	{
		/// <summary>
		///  Gets the start date and time of the appointment.
		/// </summary>
		public DateTime Start
		{
			// Start, End and Location throw on every read for cancellations; callers must not read
			// them.
			get { throw new NotImplementedException("PstMeetingCancellation.Start"); }
		}

		/// <summary>
		/// Gets the end date and time of the appointment.
		/// </summary>
		public DateTime End
		{
			get { throw new NotImplementedException("PstMeetingCancellation.End"); }
		}

		/// <summary>
		/// Gets the location for the event.
		/// </summary>
		public string Location
		{
			get { throw new NotImplementedException("PstMeetingCancellation.Location"); }
		}

		public PstMeetingCancellation(PstDataService dataService, PstItemId itemId)
			: base(dataService, itemId)
		{
		}
	}

}
