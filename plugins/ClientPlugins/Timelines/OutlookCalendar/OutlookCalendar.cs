namespace ClientPlugins.Timelines.OutlookCalendar;

/// <summary>
///   Represents Outlook calendar.
/// </summary>
public class OutlookCalendar
{
	public string Name { get; set; }
	/// <summary>
	/// Stored as an int, not a WPF color value.
	/// </summary>
	public int Color { get; set; }
	public string OutlookCalendarId { get; set; }
}
