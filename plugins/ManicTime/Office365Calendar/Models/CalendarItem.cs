using System;
using System.Collections.Generic;

namespace ManicTime.Office365Calendar.Models
{
    /// <summary>
    /// A calendar event as the calendar view returns it; property names match the JSON ones.
    /// </summary>
    public class CalendarItem
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public bool IsAllDay { get; set; }
        public Location Location { get; set; }
        public List<string> Categories { get; set; }
        public DateTimeTimeZone Start { get; set; }
        public DateTimeTimeZone End { get; set; }
    }

    public class Location
    {
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A wall-clock time (no offset, Kind Unspecified) in the time zone named by its Windows id.
    /// </summary>
    public class DateTimeTimeZone
    {
        public DateTime DateTime { get; set; }
        public string TimeZone { get; set; }
    }
}
