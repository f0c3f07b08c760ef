/*
 * Registers Google Calendar support with the host when the plugin is constructed: a timeline type
 * that allows multiple instances, with a factory for GoogleCalendarTimeline objects, and a source
 * type carrying an add-timeline view model factory, an activity fetcher and a day view loader, all
 * keyed by one name string.
 */
using System;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar;

[Plugin]
public class GoogleCalendarPlugin
{
    /// <summary>
    /// Source and timeline share one type name string, so each constant must be changed with the
    /// other in mind.
    /// </summary>
    public const string SourceTypeName = "ManicTime/GoogleCalendar";
    public const string TimelineTypeName = "ManicTime/GoogleCalendar";
    private const string PluginNameKey = "ManicTime.Plugin.GoogleCalendar.Name";

    public GoogleCalendarPlugin(
        ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry,
        PluginContext pluginContext,
        GoogleCalendarDayViewLoader loader,
        Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel,
        GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
    {
        // The factory lambda below captures this variable, so every timeline it creates shares the
        // one registered TimelineType instance.
        TimelineType timelineType = null;
        // The display name is resolved through the translator each time the delegate runs, not
        // fixed at construction.
        timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(PluginNameKey))
            .WithAllowMultipleInstances(true);
        timelineTypeRegistry.RegisterTimeline(timelineType);
        timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
            () => new GoogleCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName, x => x.TimelineType.GetDefaultDisplayName()));

        sourceTypeRegistry.RegisterSourceType(
            new SourceType(SourceTypeName, () => translator.GetTranslation(PluginNameKey), 8)
                .WithHelpTopic(WebTopics.HelpAddGoogleTimeline));
        // Passes the delegate rather than a view model, so one is built only when the registry
        // invokes it.
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddGoogleCalendarTimelineViewModel);
        sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, googleCalendarActivityFetcher);
        sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
    }
}
