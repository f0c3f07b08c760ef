/*
 * Checks that the Google and Outlook calendar sources stop with a known exception when fetching
 * activities or loading a day view from an empty timeline file, and that the shared host still
 * answers the next command afterwards. It also checks that the Google timeline editor page shows
 * the service's sign-in error once the page is loaded.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.Views;

public class CalendarStopTests
{
    /// <summary>
    /// Each case pairs a source type with the exception name that the host's reply must start with,
    /// after the "error: " prefix.
    /// </summary>
    [Theory]
    [InlineData("ManicTime/GoogleCalendar", "TypeInitializationException")]
    [InlineData("ManicTime/OutlookCalendar", "ArgumentNullException")]
    public void GoogleAndOutlookReportWhereTheyStopAndTheNextCommandIsAnswered(string sourceType, string stop)
    {
        var host = Loaded.Shared;
        var timeline = Loaded.WriteFile("{}");

        Assert.StartsWith("error: " + stop, host.Run($"activities {sourceType} {timeline} 2026-12-14 2026-12-14"));
        Assert.StartsWith("error: " + stop, host.Run($"dayview {sourceType} {timeline} 2026-12-14T00:00 2026-12-15T00:00"));
        // A status query for a process nobody reported answers "none", which shows the command
        // loop survived both failures.
        Assert.Equal("none", host.Run("status nothing.exe 1"));
    }

    [Fact]
    public void EditingAGoogleTimelineShowsTheServicesError()
    {
        var host = Loaded.Shared;
        var timeline = host.Timelines.Create("ManicTime/GoogleCalendar", "ManicTime/GoogleCalendar");
        timeline.TimelineKey = "ann";
        var page = host.Sources.AddTimelineViewModelFactories["ManicTime/GoogleCalendar"]();
        page.State = new TimelineEditorWizardState { EditedTimeline = timeline };

        page.OnViewLoaded(false);

        // The page sets Error some time after OnViewLoaded returns, so this polls for about five
        // seconds until a message appears.
        var error = Loaded.Eventually(() => ((AddGoogleCalendarTimelineViewModel)page).Error?.Message, m => m != null);
        Assert.Equal("Not signed in to Google Calendar; authorize again.", error);
    }
}
