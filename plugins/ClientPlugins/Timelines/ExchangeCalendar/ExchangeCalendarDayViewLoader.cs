/*
 * Loads calendar meetings for the day view on a queued work item and reports the outcome through a
 * callback. Meetings are fetched only for the first timeline in the request, over the shifted
 * local-time window, and the same activity array is handed to every requested timeline. Any
 * exception is caught and passed to the callback, with a default result for each timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Time;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarDayViewLoader: IDayViewLoader
{
    public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE passwordEncryption, Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _credentials = credentials;
        _office365CalenderService = office365CalenderService;
        _passwordEncryption = passwordEncryption;
        _globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// Returns as soon as the work is queued. The callback then gets either results with a null
    /// exception, or default results with the exception. The timestamp values in the dictionary are
    /// never read.
    /// </summary>
    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
        ThreadHelper.QueueUserWorkItem(() =>
        {
        try
        {
        // An empty dictionary makes First throw. The catch below then reports an empty result
        // dictionary along with that exception.
        var timeline = timelinesWithTimestamps.First().Key;
        var defaultGroup = new Lazy<Group>(() => _timelineEntityFactory.Create<Group>(timeline));
        var defaultActivity = new Lazy<Finkit.ManicTime.Plugins.Activities.Activity>(() => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(timeline));

        var from = DayStartShift.Instance.Shift(fromLocalTime);
        var to = DayStartShift.Instance.Shift(toLocalTime);
        // ToArray forces the fetch here, so converter errors are raised inside the try and not
        // later when the day view enumerates the results.
        var acts = ExchangeCalendarConverter.GetOffice365MeetingActivities(_credentials, _office365CalenderService, _passwordEncryption, _globalAppSettings, timeline,
            from, to, defaultGroup, defaultActivity).ToArray();

        // Each timeline gets the same activities, no folders, and null as the third value.
        onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => new DayViewLoadResult(acts, new Folder[0], null)), null);
        }
        catch (Exception ex)
        {
            onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => default(DayViewLoadResult)), ex);
        }
        });
    }

    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly Office365Credentials _credentials;
    private readonly Office365CalendarService _office365CalenderService;
    private readonly IPE _passwordEncryption;
    private readonly GlobalAppSettings _globalAppSettings;
}
