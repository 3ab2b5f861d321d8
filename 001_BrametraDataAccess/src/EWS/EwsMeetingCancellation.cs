using System;
using Brametra.DataAccess.Common;


namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Meeting cancellation over a server email message; its time and location members are not
    /// backed by the property bag and always throw when read.
    /// </summary>
    internal class EwsMeetingCancellation : EwsMeetingMessage, IBrametraMeetingCancellation
    {
        /// <summary>
        /// Always throws NotImplementedException, so callers must not read Start on a cancellation.
        /// </summary>
        public System.DateTime Start
        {
            get { throw new NotImplementedException("EwsMeetingCancellation.Start"); }
        }

        public System.DateTime End
        {
            get { throw new NotImplementedException("EwsMeetingCancellation.End"); }
        }

        public string Location
        {
            get { throw new NotImplementedException("EwsMeetingCancellation.Location"); }
        }

        public EwsMeetingCancellation(EwsDataService dataService)
            : base(dataService)
        {
        }

        public EwsMeetingCancellation(EwsDataService dataService, Microsoft.Exchange.WebServices.Data.EmailMessage meetingCancellation)
            : base(dataService, meetingCancellation)
        {
        }
    }

}
