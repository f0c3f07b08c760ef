using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;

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
	private const string PluginNameTranslationKey = "ManicTime.Plugin.OutlookCalendar.Name";
}
