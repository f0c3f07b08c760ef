/*
 * Makes Outlook calendar timelines available by registering, in the constructor, a timeline type
 * and a source type under the same string. The source type is then bound to the injected
 * add-timeline view model factory, activity fetcher and day view loader. The registries are handed
 * everything they need to create timelines later.
 */
using System;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.OutlookCalendar;

[Plugin]
public class OutlookCalendarPlugin
{
	/// <summary>
	/// The source type and timeline type share one string value; keep both in step if either
	/// changes.
	/// </summary>
	public const string SourceTypeName = "ManicTime/OutlookCalendar";
	public const string TimelineTypeName = "ManicTime/OutlookCalendar";
	/// <summary>
	/// Both the timeline type and the source type take their display names from this key, through
	/// lambdas that look the translation up each time they run.
	/// </summary>
	private const string PluginNameTranslationKey = "ManicTime.Plugin.OutlookCalendar.Name";

	public OutlookCalendarPlugin(
		ITranslator translator,
		ITimelineTypeRegistry timelineTypeRegistry,
		ISourceTypeRegistry sourceTypeRegistry,
		PluginContext pluginContext,
		OutlookCalendarDayViewLoader loader,
		Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel,
		OutlookCalendarActivityFetcher outlookCalendarActivityFetcher)
	{
		TimelineType timelineType = null;
		// Multiple instances are allowed, so the user can add more than one timeline of this type.
		timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(PluginNameTranslationKey))
			.WithAllowMultipleInstances(true);
		timelineTypeRegistry.RegisterTimeline(timelineType);
		// The factory closure captures the registered timelineType, so every timeline it creates
		// shares that same instance.
		timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
			() => new OutlookCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName, x => x.TimelineType.GetDefaultDisplayName()));

		sourceTypeRegistry.RegisterSourceType(
			new SourceType(SourceTypeName, () => translator.GetTranslation(PluginNameTranslationKey), 9)
				.WithHelpTopic(WebTopics.HelpAddOutlookTimeline));
		// The factory delegate is stored rather than called here, so a view model is created only
		// when the registry invokes it.
		sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddOutlookCalendarSourceTimelineViewModel);
		sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, outlookCalendarActivityFetcher);
		sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
	}
}
