using System;

namespace Brametra.DataAccess.PST
{
	using Brametra.DataAccess.Common;

	/// <summary>
	/// Meeting messages are emails plus a location; all fields still go through the shared
	/// PropertyBag.
	/// </summary>
	internal class PstMeetingMessage : PstEmailMessage, IBrametraMeetingMessage
	{
		/// <summary>
		/// Gets or sets the location where the meeting associated with this message takes place.
		/// * NameDescription
		/// * 0x00008208 PidLidLocation
		/// </summary>
		public string Where
		{
			get
			{
				// Unset location reads as null.
				return PropertyBag.Contains(BrametraMeetingMessageSchema.Where)
					? (string) PropertyBag[BrametraMeetingMessageSchema.Where]
					: null;
			}
			set { PropertyBag[BrametraMeetingMessageSchema.Where] = value; }
		}

		public PstMeetingMessage(PstDataService dataService, PstItemId itemId)
			: base(dataService, itemId)
		{
		}
	}

}
