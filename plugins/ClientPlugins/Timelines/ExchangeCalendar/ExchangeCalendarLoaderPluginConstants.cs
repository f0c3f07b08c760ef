/*
 * Type names for the timeline and its source, which hold the same value.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarLoaderPluginConstants
{
    public const string TimelineTypeName = "ManicTime/ExchangeCalendar";
    public const string SourceTypeName = "ManicTime/ExchangeCalendar";
}
