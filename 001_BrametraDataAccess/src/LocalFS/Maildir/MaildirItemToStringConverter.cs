using System;
using System.Text;

using Brametra.DataAccess.Common;
using Brametra.DataAccess.Common.ConversionAlgorithms;
using Brametra.DataAccess.IMAP;
using Brametra.DataAccess.LocalFS;

namespace Brametra.DataAccess.LocalFS.Maildir
{
    /// <summary>
    /// Picks the output format from the item class; must match the extensions chosen in
    /// MaildirDataService.
    /// </summary>
    class MaildirItemToStringConverter : IBrametraItemToStringConverter
    {
        public string Convert(BrametraItem item)
        {
            // appointment
            if (item.ItemClass == "IPM.Appointment")
            {
                // The item must implement IBrametraAppointment; otherwise the cast gives null.
                AppointmentObjectToiCalendar converter = new AppointmentObjectToiCalendar(item as IBrametraAppointment);
                return converter.Convert();
            }
            // contact item
            else if (item.ItemClass == "IPM.Contact")
            {
                ContactTovCard converter = new ContactTovCard(item as IBrametraContact);
                return converter.Convert();
            }
            // email
            else
            {
                // Any class other than appointment or contact is written as MIME text.
                BrametraItemToChilkatEmailConverter converter = new BrametraItemToChilkatEmailConverter();
                var email = converter.Convert(item);
                return email.GetMime();
            }
        }
    }
}
