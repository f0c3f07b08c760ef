/*
 * Turns calendar items into activities for one requested range, choosing a source from the
 * timeline: a stored username and password use the Exchange web service, otherwise an access token
 * uses Office 365, and with neither it throws. Both sources are queried a day wider on each side,
 * and the items are filtered here. Each private overload makes one colored group that every
 * returned activity shares. It names each activity from subject, location and categories,
 * stretches all-day items over the whole range as inactive, and skips timed items outside the
 * range.
 */
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar;
public static class ExchangeCalendarImporter
{
    public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Group> getNewGroup, Func<Activity> getNewActivity,
            DateTime from, DateTime to, Office365CalendarService office365CalenderService, Func<string, string> decryptPassword, TimeSpan dayStartShift)
    {
        // Both keys must be present, and this credential path wins even when an access token is
        // also set.
        if (timeline.Properties.TryGetValue("Password", out var password) && timeline.Properties.TryGetValue("Username", out var username))
        {
            // The window is widened by a day on each side, and the overload then drops items
            // outside the requested range.
            var calendarItemTypes = ExchangeCalendarService.GetCalendarItems((string) username, decryptPassword((string) password), from.AddDays(-1), to.AddDays(1));
            return GetEvents(getNewActivity, getNewGroup, calendarItemTypes.ToArray(), from, to, dayStartShift);
        }

        if (timeline.AccessToken != null)
        {
            // Both calls block on their tasks through Result. The mailbox time zone is passed on
            // to interpret the item times.
            var tz = office365CalenderService.GetTimezoneSetting(timeline).Result;
            var calendarItems = office365CalenderService.GetCalendarItems(from.AddDays(-1), to.AddDays(1), timeline).Result;
            return GetEvents(getNewActivity, getNewGroup, calendarItems, from, to, dayStartShift, tz);
        }

        throw new Exception("Please set up connection");
    }

    private static Activity[] GetEvents(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarItem[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift, Office365TimeZone tz)
    {
        var activities = new List<Activity>();
        var group = getNewGroup();

        group.Color = ColorHelper.RgbValuesToColor(47, 132, 201);
        // This throws if the id from the service is not a time zone known to this machine.
        var tzi = TimeZoneInfo.FindSystemTimeZoneById(tz.TimeZone);

        // This must run before DisplayName is overwritten, so that DisplayKey keeps the name the
        // group came with.
        group.DisplayKey = group.DisplayName;
        group.DisplayName = "Exchange Calendar";
        group.SourceId = "Exchange Calendar";

        foreach (var e in calendarItems)
        {
            // All-day items are kept only when their start equals the shifted range start, so
            // all-day items for other days are skipped.
            if (e.IsAllDay && from.GetShiftedTime(dayStartShift) != e.Start.DateTime)
                continue;

            var times = CalendarItemService.GetTimes(e, tzi, from.GetShiftedTime(dayStartShift), to.GetShiftedTime(dayStartShift));

            // A null result means the timed item falls outside the range. All-day items ignore
            // times.
            if (!e.IsAllDay && times == null)
                continue;

            var activity = getNewActivity();

            activity.SourceId = e.Id;
            // For example, subject Standup, location Room 4 and categories Work and Team give
            // "Standup - Room 4 [Work, Team ]". An empty location or no categories drops that
            // part.
            activity.DisplayName = e.Subject + (string.IsNullOrEmpty(e.Location?.DisplayName) ? "" : " - " + e.Location.DisplayName + "") + (e.Categories != null && e.Categories.Count > 0 ? " [" + string.Join(", ", e.Categories) + " ]" : "");

            var subject = e.Subject;
            activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(subject);
            activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(subject);
            activity.Group = group;

            // All-day items cover the whole requested range and are marked inactive.
            if (e.IsAllDay)
            {
                activity.StartTime = from;
                activity.EndTime = to;
                activity.IsActive = false;
            }
            else
            {
                activity.StartTime = times.StartTime;
                activity.EndTime = times.EndTime;
            }

            activities.Add(activity);
        }

        return activities.ToArray();
    }


    private static Activity[] GetEvents(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarItemType[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift)
    {
        var activities = new List<Activity>();
        var group = getNewGroup();

        group.Color = ColorHelper.RgbValuesToColor(47, 132, 201);

        group.DisplayKey = group.DisplayName;
        group.DisplayName = "Exchange Calendar";
        group.SourceId = "Exchange Calendar";

        foreach (var e in calendarItems)
        {
            if (e.IsAllDayEvent)
            {
                if (from.GetShiftedTime(dayStartShift) != e.Start.ToLocalTime())
                    continue;
            }
            else if (e.End.ToLocalTime() <= from || e.Start.ToLocalTime() >= to)
                continue;

            var activity = getNewActivity();

            activity.SourceId = e.ItemId.Id;
            activity.DisplayName = e.Subject + (string.IsNullOrEmpty(e.Location) ? "" : " - " + e.Location + "") + (e.Categories == null || e.Categories.Length == 0 ? "" : " [" + string.Join(", ", e.Categories) + " ]");

            var subject = e.Subject;
            activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(subject);
            activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(subject);
            activity.Group = group;

            if (e.IsAllDayEvent)
            {
                activity.StartTime = from;
                activity.EndTime = to;
                activity.IsActive = false;
            }
            else
            {
                // Clips the event to the requested range, e.g. a 9:00 to 11:00 meeting with from
                // at 10:00 becomes 10:00 to 11:00.
                activity.StartTime = from > e.Start.ToLocalTime() ? from : e.Start.ToLocalTime();
                activity.EndTime = to < e.End.ToLocalTime() ? to : e.End.ToLocalTime();
            }

            activities.Add(activity);
        }

        return activities.ToArray();
    }
}
