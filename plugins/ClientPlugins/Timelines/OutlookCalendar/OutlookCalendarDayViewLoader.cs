/*
 * Loads calendar events for the day view on a worker thread and reports each timeline separately
 * through onLoadComplete. A report carries either a DayViewLoadResult holding the events and no
 * folders, or a null result paired with the exception.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using static Finkit.ManicTime.Shared.DayStartShifting.DayStartShiftAppSettingsExtensions;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarDayViewLoader : IDayViewLoader
{
	private readonly ITimelineEntityFactory _timelineEntityFactory;
	private readonly GlobalAppSettings _globalAppSettings;

	public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
	{
		_timelineEntityFactory = timelineEntityFactory;
		_globalAppSettings = globalAppSettings;
	}

	public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
	{
		// BeginLoad returns at once, and onLoadComplete is invoked from the queued worker thread
		// rather than the caller's.
		ThreadHelper.QueueUserWorkItem(() =>
		{
			try
			{
				foreach (var timeline in timelinesWithTimestamps.Keys)
				{
					// The per-timeline try keeps one failing timeline from stopping the rest; for
					// example, a timeline that is not an OutlookCalendarTimeline fails the cast
					// and is reported with a null result and the exception.
					try
					{
						var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

						// ToDictionary runs the value lambda immediately, so the import happens
						// here and its exceptions reach the catch below.
						onLoadComplete(new[] { timeline }.ToDictionary((a) => a, (a) =>
						{
							var results =
								OutlookCalendarImporter.GetEvents(
									outlookCalendarTimeline.OutlookCalendars,
									outlookCalendarTimeline.UseCategories,
									() => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(outlookCalendarTimeline),
									() => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(outlookCalendarTimeline),
									fromLocalTime, toLocalTime, _globalAppSettings.GetDayStartShift());

							return new DayViewLoadResult(
								results,
								Array.Empty<Finkit.ManicTime.Plugins.Folders.Folder>(),
								null);
						}), null);
					}
					catch (Exception ex)
					{
						ApplicationLog.WriteError(ex);
						onLoadComplete(new[] { timeline }.ToDictionary((a) => a, (a) => (DayViewLoadResult)null), ex);
					}
				}
			}
			catch (Exception ex)
			{
				// Catches failures escaping the per-timeline handling, such as onLoadComplete
				// throwing inside the inner catch; every timeline is then reported null with that
				// error.
				ApplicationLog.WriteError(ex);
				onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary((a) => a, (a) => (DayViewLoadResult)null), ex);
			}
		});
	}
}
