namespace Brametra.DataAccess.EDB
{
	using System;
    using Common;

    /// <summary>
    /// Start, End and Location are not read from the store and throw on access.
    /// </summary>
    internal class EdbMeetingCancellation : EdbMeetingMessage, IBrametraMeetingCancellation
    {
        public DateTime Start
        {
            get { throw new NotImplementedException("EdbMeetingCancellation.Start"); }
        }

        public DateTime End
        {
            get { throw new NotImplementedException("EdbMeetingCancellation.End"); }
        }

        public string Location
        {
            get { throw new NotImplementedException("EdbMeetingCancellation.Location"); }
        }

		public EdbMeetingCancellation(EdbDataService dataService, EdbItemId itemId) : base(dataService, itemId) {}
	}
}
