/*
 * Registers the Exchange calendar timeline with the host once, when the constructor runs: each
 * injected collaborator is handed to a registry and nothing is kept afterwards. Registrations for
 * the timeline itself use the timeline type name, while the wizard, fetcher and day view loader
 * are registered under the source type name.
 */
using System;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Client.ActivityTimelines;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.ExchangeCalendar;

[Plugin]
public class ExchangeCalendarPlugin
{
    /// <summary>
    /// Looked up through the translator only when the source type's name delegate is called, not at
    /// registration.
    /// </summary>
    private const string TranslationKeyName = "ManicTime.Plugin.ExchangeCalendar.Name";

    /// <summary>
    /// Registers the timeline type, its factories and the source type with its wizard, fetcher and
    /// day view loader, all keyed by the shared name.
    /// </summary>
    public ExchangeCalendarPlugin(
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            ExchangeCalendarDayViewLoader loader,
            Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel, 
            ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher
        )
    {
        // Declared before assignment so the factory lambda below captures the registered instance.
        TimelineType timelineType = null;
        // The display name is also a delegate, so the translation is resolved each time it is
        // asked for.
        timelineType = new TimelineType(pluginContext.Spec,
                    ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => translator.GetTranslation("ManicTime.Type.SingleTimeline.Name"))
                .WithAllowMultipleInstances(true);
        timelineTypeRegistry.RegisterTimeline(timelineType);

        // Every timeline the factory creates shares the single timelineType instance and takes its
        // display name from that type's default.
        timelineTypeRegistry.RegisterTimelineFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
            () => new ExchangeCalendarTimeline(timelineType, ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName, x => x.TimelineType.GetDefaultDisplayName()));

        // Matches the importer, which puts every fetched event into one shared group.
        timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());
        // The icon path is built from the plugin assembly's own folder, so the Assets directory
        // must sit beside that assembly.
        sourceTypeRegistry.RegisterSourceType(
            new SourceType(ExchangeCalendarLoaderPluginConstants.SourceTypeName, () => translator.GetTranslation(TranslationKeyName), 7)
                .WithHelpTopic(Finkit.ManicTime.Common.WebTopics.HelpAddExchangeTimeline)
                .WithIcon32Path(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(typeof(ExchangeCalendarPlugin)).Location), "Assets", "exchange-32.xaml"))
                .WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Description"))
                );
        // A factory is registered rather than an instance, so the wizard's view model is created
        // only when the factory is invoked.
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.SourceTypeName, createAddExchangeCalendarSourceTimelineViewModel);
        // The single injected fetcher and loader instances serve every timeline of this source
        // type.
        sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.SourceTypeName, exchangeCalendarActivityFetcher);
        sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.SourceTypeName, loader);
    }
}
