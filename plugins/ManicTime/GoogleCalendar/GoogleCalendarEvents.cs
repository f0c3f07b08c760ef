namespace ManicTime.GoogleCalendar;

/// <summary>
/// One calendar with its events in the asked range; Color is the host's colour int.
/// </summary>
public record GoogleCalendarEvents(string Id, string Title, int Color, GoogleCalendarEvent[] CalendarEvents);

/// <summary>
/// An all-day event starts and ends at local midnight of its dates; the end date is exclusive.
/// </summary>
public record GoogleCalendarEvent(
    string Id,
    string Summary,
    string Location,
    string Description,
    bool IsAllDay,
    DateTimeOffset StartTime,
    DateTimeOffset EndTime);
