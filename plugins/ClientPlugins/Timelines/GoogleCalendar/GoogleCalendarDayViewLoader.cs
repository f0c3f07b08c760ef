/*
 * Loads Google Calendar activities for a day view inside a queued work item, asking the importer
 * for each timeline's events over the requested local range. Results go back through the callback
 * one timeline at a time, each call carrying a single-entry dictionary. A failure for one timeline
 * is reported as a null result with its exception, and the loop carries on. A failure outside the
 * per-timeline handling reports every timeline as null with that exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarDayViewLoader(
    ITimelineEntityFactory timelineEntityFactory,
    GoogleCalendarImporter googleCalendarImporter)
    : IDayViewLoader
{
    public void BeginLoad(
        Dictionary<Timeline, object> timelinesWithTimestamps,
        DateTime fromLocalTime,
        DateTime toLocalTime,
        Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
        ThreadHelper.QueueUserWorkItem(() =>
        {
            try
            {
                foreach (var timeline in timelinesWithTimestamps.Keys)
                {
                    try
                    {
                        // A timeline of another type makes this cast throw; the inner catch
                        // reports that timeline alone as failed.
                        var googleCalendarTimeline = (GoogleCalendarTimeline)timeline;
                        var activities = googleCalendarImporter.GetEvents(googleCalendarTimeline.TimelineKey,
                            () => timelineEntityFactory.Create<Group>(timeline),
                            () => timelineEntityFactory.Create<Activity>(timeline),
                            googleCalendarTimeline.CalendarsToShow,
                            fromLocalTime,
                            toLocalTime);

                        // On success the result holds the imported activities, an empty folder
                        // array and a null third argument.
                        onLoadComplete(
                            new[] {timeline}.ToDictionary(a => a,
                                a => new DayViewLoadResult(activities, new Folder[] { }, null)), null);
                    }
                    catch (Exception exp)
                    {
                        onLoadComplete(new[] {timeline}.ToDictionary(a => a, a => (DayViewLoadResult)null), exp);
                    }
                }
            }
            catch (Exception e)
            {
                // Every key is reported here, so timelines already passed to the callback can be
                // reported a second time.
                onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
            }
        });
    }
}
