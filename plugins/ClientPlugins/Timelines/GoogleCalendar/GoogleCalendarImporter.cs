/*
 * Turns calendar data from the Google Calendar service into activities, blocking on the service's
 * task through Result. Each returned calendar becomes one group with its color, title and id. Its
 * events become activities linked to that group and clipped to the requested range. Timed events
 * are all kept. All-day events are kept only when they cover the whole range after the day-start
 * shift.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using Finkit.ManicTime.Shared.Time;
using Finkit.ManicTime.Common;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarImporter(
    GoogleCalendarService googleCalendarService,
    GlobalAppSettings globalAppSettings)
{
    public Activity[] GetEvents(
        string timelineKey,
        Func<Group> createGroup,
        Func<Activity> createActivity,
        string[] calendarIds,
        DateTime from,
        DateTime to)
    {
        return googleCalendarService
            .GetCalendarEvents(timelineKey, @from, to, calendarIds)
            .Result
            .SelectMany(a =>
            {
                // The day-start shift is read from a fresh settings snapshot once per calendar,
                // not once per call.
                var dayStartShift = DayStartShiftAppSettingsExtensions.GetDayStartShift(globalAppSettings.GetSnapshot());
                var group = createGroup();
                group.Color = a.Color;
                // DisplayKey takes the factory-given display name before the calendar title
                // overwrites it.
                group.DisplayKey = group.DisplayName;
                group.DisplayName = a.Title;
                group.SourceId = a.Id;
                return a.CalendarEvents.Where(a =>
                    !a.IsAllDay || a.StartTime.DateTime.FromUnshiftedDateTime() <= from.AsStartDate(dayStartShift) &&
                    a.EndTime.DateTime.FromUnshiftedDateTime() >= to.AsStartDate(dayStartShift)).Select(a =>
                {
                    var activity = createActivity();
                    // Putting the group id before the event id keeps activity ids distinct when
                    // two calendars share an event id.
                    activity.SourceId = $"{group.GroupId}{StringTable.Text(10152)}{a.Id}";
                    activity.DisplayName =
                        $"{a.Summary}{(!string.IsNullOrEmpty(a.Location) ? $"{StringTable.Text(9474)}{a.Location}{StringTable.Text(9598)}" : "")}";
                    var description = a.Description;
                    activity.Group = group;
                    activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(description);
                    activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(description);
                    // All-day events fill the whole requested range and are marked inactive.
                    if (a.IsAllDay)
                    {
                        activity.StartTime = from;
                        activity.EndTime = to;
                        activity.IsActive = false;
                    }
                    else
                    {
                        // Timed events are clipped to the range; for a 9:00–17:00 range, an
                        // 8:00–10:00 event becomes 9:00–10:00.
                        activity.StartTime = from > a.StartTime.DateTime ? from : a.StartTime.DateTime;
                        activity.EndTime = to < a.EndTime.DateTime ? to : a.EndTime.DateTime;
                    }

                    return activity;
                });
            }).ToArray();
    }
}
