using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EDB
{
	using System;

	/// <summary>
	/// Base for meeting requests, responses and cancellations, adding only the meeting place.
	/// </summary>
	internal class EdbMeetingMessage : EdbEmailMessage, IBrametraMeetingMessage
	{
		public string Where
		{
			get
			{
				if (PropertyBag.Contains(BrametraMeetingMessageSchema.Where))
				{
					return (string)PropertyBag[BrametraMeetingMessageSchema.Where];
				}

				return null;
			}
			set
			{
				PropertyBag[BrametraMeetingMessageSchema.Where] = value;
			}
		}
	
		public EdbMeetingMessage(EdbDataService dataService,  EdbItemId itemId) : base(dataService, itemId) { }
	}
}
