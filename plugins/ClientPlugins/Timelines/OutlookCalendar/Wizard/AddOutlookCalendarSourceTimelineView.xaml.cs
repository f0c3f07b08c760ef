/*
 * Code-behind for a wizard view control; its constructor only builds the visual tree defined in
 * the matching XAML.
 */
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

/// <summary>
///   Interaction logic for AddOutlookCalendarSourceTimelineView.xaml.
/// </summary>
public partial class AddOutlookCalendarSourceTimelineView : ViewControl
{
	public AddOutlookCalendarSourceTimelineView()
	{
		InitializeComponent();
	}
}
