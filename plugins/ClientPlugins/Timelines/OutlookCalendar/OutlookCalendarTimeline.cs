using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarTimeline : Timeline
{
	public OutlookCalendarTimeline(
		TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
		: base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
	{
	}

	/// <summary>
	///   Gets or sets the Outlook calendars.
	/// </summary>
	public List<OutlookCalendar> OutlookCalendars
	{
		// On first read an empty list is stored in Properties, so callers can add to it and
		// changes persist with the timeline.
		get => GetPropertyValueOrDefault<List<OutlookCalendar>>(nameof(OutlookCalendars)) ?? (OutlookCalendars = new List<OutlookCalendar>());
		set => Properties[nameof(OutlookCalendars)] = value;
	}

	/// <summary>
	///   Gets or sets whether app should use categories for events.
	/// </summary>
	public bool UseCategories
	{
		// Defaults to true when unset, and that default is written back into Properties on first
		// read.
		get => GetPropertyValueOrDefault<bool?>(nameof(UseCategories)) ?? (UseCategories = true);
		set => Properties[nameof(UseCategories)] = value;
	}
}
