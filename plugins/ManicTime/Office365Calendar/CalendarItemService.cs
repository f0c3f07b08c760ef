using ManicTime.Office365Calendar.Models;
using System;

namespace ManicTime.Office365Calendar
{
    public static class CalendarItemService
    {
        /// <summary>
        /// The event's times in the mailbox's zone, clipped to from and to; null when the event
        /// lies wholly outside that range.
        /// </summary>
        public static CalendarItemTimes GetTimes(CalendarItem e, TimeZoneInfo mailboxZone, DateTime from, DateTime to)
        {
            var start = ToZone(e.Start, mailboxZone);
            var end = ToZone(e.End, mailboxZone);
            if (end <= from || start >= to)
                return null;

            return new CalendarItemTimes
            {
                StartTime = start < from ? from : start,
                EndTime = end > to ? to : end
            };
        }

        private static DateTime ToZone(DateTimeTimeZone time, TimeZoneInfo zone)
        {
            var source = TimeZoneInfo.FindSystemTimeZoneById(time.TimeZone);
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time.DateTime, DateTimeKind.Unspecified), source, zone);
        }
    }

    public class CalendarItemTimes
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
