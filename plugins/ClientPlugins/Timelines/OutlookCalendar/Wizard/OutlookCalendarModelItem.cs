/*
 * Wraps one Outlook calendar folder with a checked flag for a selectable list, and raises
 * PropertyChanged only when a value actually changes.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

public class OutlookCalendarModelItem : INotifyPropertyChanged
{
	private bool _isChecked;
	private OutlookCalendarFolder _outlookCalendarFolder;

	public bool IsChecked
	{
		get => _isChecked;
		set
		{
			if (_isChecked == value) return;
			_isChecked = value;
			OnPropertyChanged(nameof(IsChecked));
		}
	}

	public OutlookCalendarFolder OutlookCalendarFolder
	{
		get => _outlookCalendarFolder;
		set
		{
			if (_outlookCalendarFolder == value) return;
			_outlookCalendarFolder = value;
			OnPropertyChanged(nameof(OutlookCalendarFolder));
		}
	}

	protected void OnPropertyChanged(string propertyName)
		=> PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

	/// <summary>
	/// Starting with an empty delegate lets OnPropertyChanged invoke the event without a null check
	/// when nothing has subscribed.
	/// </summary>
	public event PropertyChangedEventHandler PropertyChanged = delegate { };
}
