/*
 * Turns imported Google Calendar events into timeline activities, walking day by day from the
 * newest requested day back to the oldest. Each day's bounds are shifted by the day-start shift
 * from a global settings snapshot, and the importer gets factory callbacks so the groups and
 * activities it creates belong to this timeline. Results are lazy: each day is fetched only when
 * enumeration reaches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;
        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
            _globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity>? Enumerate(Timeline timeline, int startDate, int endDate, string query,
            DefaultNodeBehavior defaultNodeBehavior)
        {
            var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();

            // Inclusive on both ends, counting down; when startDate is greater than endDate
            // nothing is yielded.
            for (var date = endDate; date >= startDate; date--)
            {
                // Throws InvalidCastException on first enumeration if the timeline is not a
                // GoogleCalendarTimeline.
                var gcTimeline = (GoogleCalendarTimeline)timeline;
                var events = _googleCalendarImporter.GetEvents(
                    gcTimeline.TimelineKey,
                    () => _timelineEntityFactory.Create<Group>(timeline),
                    () => _timelineEntityFactory.Create<Activity>(timeline),
                    gcTimeline.CalendarsToShow,
                    date.AsStartDateTime((TimeSpan)dayStartShift),
                    date.AsEndDateTime((TimeSpan)dayStartShift));

                // Sorting each day by descending end time matches the backward day loop, so output
                // runs latest first.
                foreach (var item in events.OrderByDescending(x => x.EndTime))
                {
                    yield return item;
                }
            }
        }
    }
}
