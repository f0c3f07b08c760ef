/*
 * Streams calendar activities for a range of day numbers, newest day first. For each day it asks
 * OutlookCalendarImporter for that day's events, passing the timeline's calendars, its category
 * setting, and factories that create groups and activities bound to the timeline.
 */
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using System.Collections.Generic;
using System.Linq;
using static Finkit.ManicTime.Shared.DayStartShifting.DayStartShiftAppSettingsExtensions;
using static Finkit.ManicTime.Common.WindowsDayStartShiftHelper;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarActivityFetcher : IActivityFetcher
{
	private readonly ITimelineEntityFactory _timelineEntityFactory;
	private readonly GlobalAppSettings _globalAppSettings;

	public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
	{
		_timelineEntityFactory = timelineEntityFactory;
		_globalAppSettings = globalAppSettings;
	}

	public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
	{
		// The day start shift is read once per call, so every day in the range uses the same
		// boundaries when AsStartDateTime and AsEndDateTime turn a day number into its shifted
		// start and end.
		var daySettings = _globalAppSettings.GetDayStartShift();

		// Walks from endDate down to startDate inclusive: with startDate 5 and endDate 7 it
		// queries days 7, 6, 5, and if startDate exceeds endDate nothing is yielded.
		for (var day = endDate; day >= startDate; day--)
		{
			var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

			// Sorting each day's events by EndTime descending keeps the whole stream running from
			// latest to earliest; because of yield, the importer only runs as the caller
			// enumerates.
			foreach (var activity in OutlookCalendarImporter.GetEvents(
				outlookCalendarTimeline.OutlookCalendars,
				outlookCalendarTimeline.UseCategories,
				() => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline),
				() => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
				day.AsStartDateTime(daySettings),
				day.AsEndDateTime(daySettings),
				daySettings)
				.OrderByDescending(a => a.EndTime))
			{
				yield return activity;
			}
		}
	}
}
