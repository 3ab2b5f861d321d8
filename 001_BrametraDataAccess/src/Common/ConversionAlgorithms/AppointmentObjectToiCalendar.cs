namespace Brametra.DataAccess.Common.ConversionAlgorithms
{
    /// <summary>
    /// Builds an iCalendar (VCALENDAR with the appointment's VTIMEZONEs and one VEVENT) from one
    /// appointment.
    /// </summary>
    class AppointmentObjectToiCalendar : ICalendarSimple
    {
        IBrametraAppointment appointment_;

        public AppointmentObjectToiCalendar(IBrametraAppointment appointment)
        {
            appointment_ = appointment;
        }

        public string Convert()
        {
            iCalendar.ComponentVCalendarWriter writer = new iCalendar.ComponentVCalendarWriter();
            writer.Add(appointment_);
            return writer.Convert();
        }
    }
}
