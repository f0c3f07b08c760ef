/*
 * Wizard page that lets the user pick local Outlook calendar folders, a title, an update interval
 * in seconds and a category option, then creates or updates an Outlook calendar timeline in the
 * shared wizard state. OnViewLoaded lists the folders from the importer and, when a timeline is
 * being edited, checks its folders and copies its settings. CanMoveToNextPage normalises the
 * interval and calls TestOutlookCalendarTimeline, which builds the timeline, runs a trial import
 * of today's events, and only then adds or updates it in the state. A failure keeps the user on
 * this page, which is also the last one.
 */
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
    #region Fields

    private readonly ITimelineFactory _timelineFactory;
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly GlobalAppSettings _globalAppSettings;
    private string _updateInterval;
    private string _title;
    private List<OutlookCalendarModelItem> _outlookCalendars;
    private bool _connectionStatusVisible;
    private Exception _error;

    private bool _useCategories;

    #endregion

    #region Properties

    public string UpdateInterval
    {
        get => _updateInterval;
        set
        {
            if (_updateInterval == value) return;
            _updateInterval = value;
            // Passing null is the INotifyPropertyChanged convention for "every property changed",
            // so all bindings refresh, including derived ones such as MultipleCalendars.
            OnPropertyChanged(null);
        }
    }

    public string Title
    {
        get => _title;
        set
        {
            if (_title == value) return;
            _title = value;
            OnPropertyChanged(null);
        }
    }

    public List<OutlookCalendarModelItem> OutlookCalendars
    {
        get => _outlookCalendars;
        set
        {
            if (_outlookCalendars == value) return;
            _outlookCalendars = value;
            OnPropertyChanged(null);
        }
    }

    public bool ConnectionStatusVisible
    {
        get => _connectionStatusVisible;
        set
        {
            if (_connectionStatusVisible == value) return;
            _connectionStatusVisible = value;
            OnPropertyChanged(null);
        }
    }

    public Exception Error
    {
        get => _error;
        set
        {
            if (_error == value) return;
            _error = value;
            OnPropertyChanged(null);
        }
    }
    /// <summary>
    /// Computed, with no notification of its own; it relies on the OutlookCalendars setter's null
    /// notification and on the explicit call at the end of OnViewLoaded.
    /// </summary>
    public bool MultipleCalendars => OutlookCalendars != null && OutlookCalendars.Count > 1;

    public bool UseCategories
    {
        get => _useCategories;
        set
        {
            if (_useCategories == value) return;
            _useCategories = value;
            OnPropertyChanged(null);
        }
    }

    #endregion



    public AddOutlookCalendarSourceTimelineViewModel(
        ITimelineFactory timelineFactory,
        ITimelineEntityFactory timelineEntityFactory,
        GlobalAppSettings globalAppSettings
    )
    {
        _timelineFactory = timelineFactory;
        _timelineEntityFactory = timelineEntityFactory;
        _globalAppSettings = globalAppSettings;

        Name = Translation.Current["Outlook desktop calendar"];

        Title = Translation.Current["Outlook desktop calendar"];
        // Seconds kept as text for a text-box binding; 300 is five minutes.
        UpdateInterval = "300";
        HelpTopic = WebTopics.HelpAddOutlookTimeline;
        UseCategories = true;
    }


    #region Methods

    public override void OnViewLoaded(bool isReloaded)
    {
        base.OnViewLoaded(isReloaded);

        // The list is rebuilt on every load, so earlier checkmarks are lost until the edited
        // timeline's folders are re-checked below.
        OutlookCalendars = OutlookCalendarImporter.GetAllCalendarFolders()
            .Select(folder => new OutlookCalendarModelItem { OutlookCalendarFolder = folder })
            .ToList();

        // With only one folder it is preselected, so the page can be finished without a click.
        if (OutlookCalendars.Count() == 1) OutlookCalendars[0].IsChecked = true;

        if (State.EditedTimeline != null)
        {
            // Folders are matched by Id. The cast assumes the edited timeline is an
            // OutlookCalendarTimeline.
            OutlookCalendars
                .Where(folder => ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars
                    .Any(calendar => calendar.OutlookCalendarId == folder.OutlookCalendarFolder.Id))
                .Each(folder => folder.IsChecked = true);

            Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
                ? Translation.Current["Outlook calendar"]
                : State.EditedTimeline.DisplayName;

            // TotalSeconds is a double, so 300 becomes "300", while 90.5 becomes "90.5", which
            // fails int.TryParse on the next step and is reset to 300.
            UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();

            UseCategories = ((OutlookCalendarTimeline)State.EditedTimeline).UseCategories;
        }
        OnPropertyChanged(nameof(MultipleCalendars));
    }

    public override Task<bool> CanMoveToNextPage()
    {

        // The body runs on the UI dispatcher, so notifying setters fire on the binding thread;
        // Task.Run only supplies the awaitable wrapper.
        return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
                   {

                       // Empty or non-numeric text such as "abc" falls back to 300, which also
                       // keeps the int.Parse in the test from throwing.
                       if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
                           UpdateInterval = "300";

                       // An exception shows up in Error, but with no calendar checked the test
                       // returns false and leaves Error unchanged.
                       if (!TestOutlookCalendarTimeline())
                       {
                           ConnectionStatusVisible = true;
                           return false;
                       }

                       return true;
                   }));
    }

    private bool TestOutlookCalendarTimeline()
    {
        try
        {
            // Each checked folder becomes an OutlookCalendar; its colour is taken from the edited
            // timeline when it already has that calendar.
            var outlookCalendars = OutlookCalendars
                .Where(c => c.IsChecked)
                .Select(x => new OutlookCalendar
                {
                    Name = x.OutlookCalendarFolder.Name,
                    OutlookCalendarId = x.OutlookCalendarFolder.Id,
                    Color = GetOutlookCalendarColor(x.OutlookCalendarFolder.Id),
                })
                .ToList();

            // With nothing selected the test fails before any timeline is created or changed.
            if (outlookCalendars.Count() == 0)
                return false;

            // A new timeline comes from the factory; when editing, the existing object is changed
            // in place.
            var timeline = State.EditedTimeline == null
                ? (OutlookCalendarTimeline)_timelineFactory.Create(OutlookCalendarPlugin.SourceTypeName, OutlookCalendarPlugin.TimelineTypeName)
                : (State.EditedTimeline as OutlookCalendarTimeline);

            if (State.EditedTimeline == null)
                timeline.SourceTypeName = OutlookCalendarPlugin.SourceTypeName;
            timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["Outlook calendar"];
            timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 300 : int.Parse(UpdateInterval));

            timeline.UseCategories = UseCategories;

            timeline.SourceAddress = "";
            timeline.OutlookCalendars = outlookCalendars;

            // Trial import covering today, from midnight to the next midnight, with the global
            // day-start shift applied. Its results are not kept; the only effect that counts is
            // whether it throws.
            OutlookCalendarImporter.GetEvents(
                outlookCalendars,
                UseCategories,
                () => _timelineEntityFactory.Create<Group>(timeline),
                () => _timelineEntityFactory.Create<Activity>(timeline),
                Clock.Now().Date,
                Clock.Now().AddDays(1).Date,
                (TimeSpan)_globalAppSettings.GetSnapshot(null, false).GetDayStartShift());

            // The timeline reaches the wizard state only after the trial import has succeeded.
            if (State.EditedTimeline == null)
                State.AddTimeline(timeline);
            else
                State.UpdateTimeline(timeline);

            return true;
        }
        catch (Exception x)
        {
            Error = x;
            return false;
        }
    }

    public override WizardModel<TimelineEditorWizardState> GetNextPage()
    {
        // No next page exists, since IsLastPage is true.
        return null;
    }

    public override bool IsLastPage => true;

    /// <summary>
    /// Returns the stored colour of a calendar already on the edited timeline, otherwise the fixed
    /// RGB (25, 70, 67). If two entries share an Id, SingleOrDefault throws; the test's catch turns
    /// that into Error.
    /// </summary>
    private int GetOutlookCalendarColor(string OutlookCalendarId)
    {
        if (State.EditedTimeline != null)
        {
            var calendar = ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.SingleOrDefault(x => x.OutlookCalendarId == OutlookCalendarId);
            if (calendar != null)
            {
                return calendar.Color;
            }
        }

        return ColorHelper.RgbValuesToColor(25, 70, 67);
    }
    #endregion
}
