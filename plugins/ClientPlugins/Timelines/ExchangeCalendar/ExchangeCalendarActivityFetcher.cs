/*
 * Supplies meeting activities for a calendar timeline over a range of local dates. The two date
 * numbers become global times, get the day-start shift, and go with the stored credentials,
 * calendar service, password encryption and settings to
 * ExchangeCalendarConverter.GetOffice365MeetingActivities, whose results are streamed back
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarActivityFetcher : IActivityFetcher
{
    public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE passwordEncryption, Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _credentials = credentials;
        _office365CalenderService = office365CalenderService;
        _passwordEncryption = passwordEncryption;
        _globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// Because this is an iterator, no conversion or service call runs until the caller starts
    /// enumerating. The query and defaultNodeBehavior arguments are not used.
    /// </summary>
    public IEnumerable<Finkit.ManicTime.Plugins.Activities.Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
        DefaultNodeBehavior defaultNodeBehavior)
    {
        // The Lazy wrappers create the fallback group and activity for this timeline only when the
        // converter first reads Value.
        var defaultGroup = new Lazy<Group>(() => _timelineEntityFactory.Create<Group>(timeline));
        var defaultActivity = new Lazy<Finkit.ManicTime.Plugins.Activities.Activity>(() => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(timeline));

        // Both endpoints are converted and shifted the same way before becoming the converter's
        // query window.
        var from = DayStartShift.Instance.Shift(GlobalTime.FromLocalDate(startDate));
        var to = DayStartShift.Instance.Shift(GlobalTime.FromLocalDate(endDate));
        foreach (var act in ExchangeCalendarConverter.GetOffice365MeetingActivities(_credentials, _office365CalenderService, _passwordEncryption, _globalAppSettings, timeline, from, to, defaultGroup,
                     defaultActivity))
            yield return act;
    }

    /// <summary>
    /// These are set once in the constructor and passed to the converter on every enumeration.
    /// </summary>
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly Office365Credentials _credentials;
    private readonly Office365CalendarService _office365CalenderService;
    private readonly IPE _passwordEncryption;
    private readonly GlobalAppSettings _globalAppSettings;
}
