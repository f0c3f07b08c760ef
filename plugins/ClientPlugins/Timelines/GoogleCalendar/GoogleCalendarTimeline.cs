using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Represents a general Google Calendar timeline.
    /// </summary>
    public class GoogleCalendarTimeline : Timeline
    {
        /// <summary>
        /// Stored in the base Properties bag under a key from StringTable; the getter and setter each
        /// look up their own key id.
        /// </summary>
        public int GroupColor
        {
            get => GetPropertyValueOrDefault<int>(StringTable.Text(10061));
            set => Properties[StringTable.Text(9704)] = value;
        }

        /// <summary>
        /// Kept as a plain array in Properties; the setter accepts any array, including null or
        /// empty, without checks.
        /// </summary>
        public string[] CalendarsToShow
        {
            get => GetPropertyValueOrDefault<string[]>(StringTable.Text(9339));
            set => Properties[StringTable.Text(9323)] = value;
        }

        public GoogleCalendarTimeline(TimelineType timelineType,
            string typeName,
            string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        { }
    }
}
