/*
 * Checks what the shared host holds after loading the plug-in assembly: eight configurators and
 * four plug-ins; the three calendar types in each timeline and source registry, and the concrete
 * timeline, activity and wizard page types they create; five document retrievers, with the custom
 * title retriever last; and a single status provider.
 */
using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Plugins.Activities;
using Plugins.CustomTitle;
using Plugins.Socket;

public class HostTests
{
    [Fact]
    public void TheHostLoadsAllEightPlugInsAndTheirRegistrations()
    {
        var host = Loaded.Shared;
        string[] calendars = ["ManicTime/ExchangeCalendar", "ManicTime/GoogleCalendar", "ManicTime/OutlookCalendar"];

        Assert.Equal(8, host.Configurators.Count);
        Assert.Equal(4, host.Plugins.Count);
        // Order() sorts the keys, so the check does not depend on registration order. The expected
        // array is already in that order.
        Assert.Equal(calendars, host.Timelines.TimelineTypes.Keys.Order());
        Assert.Equal(calendars, host.Sources.SourceTypes.Keys.Order());
        Assert.Equal(calendars, host.Sources.ActivityFetchers.Keys.Order());
        Assert.Equal(calendars, host.Sources.DayViewLoaders.Keys.Order());

        Assert.IsType<ExchangeCalendarTimeline>(host.Timelines.Create(calendars[0], calendars[0]));
        Assert.IsType<GoogleCalendarTimeline>(host.Timelines.Create(calendars[1], calendars[1]));
        Assert.IsType<OutlookCalendarTimeline>(host.Timelines.Create(calendars[2], calendars[2]));
        // An activity created for an Exchange calendar timeline is a SingleGroupActivity.
        Assert.IsType<SingleGroupActivity>(host.Timelines.Create<Activity>(host.Timelines.Create(calendars[0], calendars[0])));

        Assert.IsType<AddExchangeCalendarSourceTimelineViewModel>(host.Sources.AddTimelineViewModelFactories[calendars[0]]());
        Assert.IsType<AddGoogleCalendarTimelineViewModel>(host.Sources.AddTimelineViewModelFactories[calendars[1]]());
        Assert.IsType<AddOutlookCalendarSourceTimelineViewModel>(host.Sources.AddTimelineViewModelFactories[calendars[2]]());

        Assert.Equal(5, host.DocumentRetreivers.Length);
        Assert.IsType<CustomTitleRetreiver>(host.DocumentRetreivers.Last());
        // Assert.Single fails unless there is exactly one provider and returns it, so count and
        // type are checked together.
        Assert.IsType<SocketStatusProvider>(Assert.Single(host.StatusProviders));
    }
}
