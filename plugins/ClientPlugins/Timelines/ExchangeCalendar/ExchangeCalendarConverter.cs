using System;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class ExchangeCalendarConverter
{
    public static Activity[] GetOffice365MeetingActivities(Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE passwordEncryption,
        GlobalAppSettings globalAppSettings, Timeline timeline, DateTime from, DateTime to, Lazy<Group> defaultGroup, Lazy<Activity> defaultActivity)
    {
        var exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;
        if (exchangeCalendarTimeline.AccessToken != null)
            credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);

        // Every meeting gets an activity of its own, of the type of the timeline's default activity.
        return ExchangeCalendarImporter.GetEvents(exchangeCalendarTimeline, () => defaultGroup.Value,
            () => (Activity)Activator.CreateInstance(defaultActivity.Value.GetType()),
            from, to, office365CalenderService, passwordEncryption.Decrypt, globalAppSettings.GetSnapshot().GetDayStartShift());
    }
}
