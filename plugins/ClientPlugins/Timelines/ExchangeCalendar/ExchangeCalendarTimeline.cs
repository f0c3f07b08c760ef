/*
 * Exposes the Exchange calendar timeline's settings as typed properties stored in the inherited
 * Properties dictionary, each under a key matching its own name, so getters read what setters
 * wrote. The importer reads the username and password keys directly from that dictionary, and it
 * takes the Office 365 path when AccessToken is not null. The token cache is kept as an int array
 * and the expiry as a string rather than a date.
 */
using Finkit.ManicTime.Plugins.Timelines;
using System;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarTimeline : Timeline
{
    public int Color
    {
        get => GetPropertyValueOrDefault<int>("Color");
        set => Properties["Color"] = value;
    }

    public string AccessToken
    {
        get => GetPropertyValueOrDefault<string>("AccessToken");
        set => Properties["AccessToken"] = value;
    }

    public int[] SerializedTokenCache
    {
        get => GetPropertyValueOrDefault<int[]>("SerializedTokenCache");
        set => Properties["SerializedTokenCache"] = value;
    }

    public string ValidUntilUtc
    {
        get => GetPropertyValueOrDefault<string>("ValidUntilUtc");
        set => Properties["ValidUntilUtc"] = value;
    }

    public string SerializedTokenCacheFormat
    {
        get => GetPropertyValueOrDefault<string>("SerializedTokenCacheFormat");
        set => Properties["SerializedTokenCacheFormat"] = value;
    }

    public string ExchangeCalendarId
    {
        get => GetPropertyValueOrDefault<string>("ExchangeCalendarId");
        set => Properties["ExchangeCalendarId"] = value;
    }

    public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    {
    }
}
