/*
 * Connects a Google Calendar timeline on a single wizard page, either creating a new one or
 * editing the one already held in the wizard state. For a new timeline, the authorize command gets
 * an OAuth credential stored under a random per-instance key and then loads the calendar list with
 * that key. For an existing timeline, the list is loaded when the view loads, using the timeline's
 * own key, and the calendars it already shows are pre-checked. When the wizard advances,
 * UpdateProperties runs on the UI dispatcher, copies the title and checked calendars into the
 * timeline, and adds or updates it in the state. Failures are routed through the Error property,
 * which displays them.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Timeline = Finkit.ManicTime.Plugins.Timelines.Timeline;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private DelegateCommand authorizeCommand;
        private readonly GoogleCalendarService service;
        private string title;
        private bool connectionStatusVisible;
        private Exception error;
        private GoogleCalendarListItem[] calendarList;
        private bool calendarListVisible;
        private Google.Apis.Auth.OAuth2.UserCredential credential;
        /// <summary>
        /// A fresh GUID per view model; the service stores the credential under it, and it becomes
        /// the new timeline's TimelineKey, which keeps the credential and the timeline linked.
        /// </summary>
        private readonly string credentialKey = Guid.NewGuid().ToString();
        /// <summary>
        /// Non-null only while authorization is running, and OnCancel relies on that to decide
        /// whether there is anything to cancel.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public DelegateCommand AuthorizeCommand
        {
            get { return authorizeCommand; }
            private set { authorizeCommand = value; }
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (title == value)
                    return;

                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool ConnectionStatusVisible
        {
            get { return connectionStatusVisible; }
            // The setter raises change notifications for ConnectionSuccessful and Error rather
            // than for this property itself.
            set
            {
                if (connectionStatusVisible == value)
                    return;

                connectionStatusVisible = value;

                OnPropertyChanged(nameof(ConnectionSuccessful));
                OnPropertyChanged(nameof(Error));
            }
        }

        public Exception Error
        {
            get { return error; }
            set
            {
                if (error == value)
                    return;

                error = value;
                OnPropertyChanged(nameof(ConnectionSuccessful));
                // Every change, including a change back to null, is passed to
                // ViewHelper.ShowError.
                ViewHelper.ShowError(WindowHost, error);
            }
        }

        public GoogleCalendarListItem[] CalendarList
        {
            get { return calendarList; }
            set
            {
                if (calendarList == value)
                    return;

                calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        public bool CalendarListVisible
        {
            get { return calendarListVisible; }
            set
            {
                if (calendarListVisible == value)
                    return;

                calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        /// <summary>
        /// True only when a timeline is being edited or a credential exists, and no error is set;
        /// for a new timeline that has not been authorized yet, the result is false.
        /// </summary>
        public bool ConnectionSuccessful
        {
            get
            {
                if (State.EditedTimeline != null ||
                    credential != null)
                    return Error == null;
                return false;
            }
        }

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.service = googleCalendarService;
            Name = Translation.Current["ClientPlugins.Timelines.GoogleCalendar.Plugin.Name"];
            Title = Translation.Current["ClientPlugins.Timelines.GoogleCalendar.Plugin.Name"];
            this.HelpTopic = WebTopics.HelpAddGoogleTimeline;
            AuthorizeCommand = new DelegateCommand(OnAuthorize);
        }

        /// <summary>
        /// Exceptions from loading the list are captured into Error because an async void method
        /// cannot pass them to a caller. Authorization is enabled only for new timelines, since
        /// edited ones reuse their stored key.
        /// </summary>
        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            var isNewTimeline = State.EditedTimeline == null;
            if (!isNewTimeline)
            {
                this.Title = String.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["ClientPlugins.Timelines.GoogleCalendar.Plugin.Name"]: State.EditedTimeline.DisplayName;
                try
                {
                    await GetCalendarList();
                }
                catch (Exception ex)
                {
                    Error = ex;
                }
            }

            AuthorizeCommand.CanExecute = isNewTimeline;
        }

        /// <summary>
        /// A cancelled authorization is ignored silently, while any other failure clears the
        /// credential. The calendar list is requested in either case, and its own errors also go to
        /// Error.
        /// </summary>
        private async void OnAuthorize()
        {
            try
            {
                IsRefreshing = true;
                ShowCancelButton = true;
                cancellationTokenSource = new CancellationTokenSource();

                await GetCredentialsAsync(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                credential = null;
                Error = ex;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                // Cleared so that OnCancel no longer sees a finished operation as pending.
                cancellationTokenSource = null;
            }

            try
            {
                await GetCalendarList();
            }
            catch (Exception ex)
            {
                Error = ex;
            }

            // Refreshes WindowVisible and shows the connection status once the whole attempt is
            // over.
            OnPropertyChanged(nameof(WindowVisible));
            ConnectionStatusVisible = true;
        }

        private async Task GetCalendarList()
        {
            // The edited timeline is cast directly, so a timeline of any other type throws
            // InvalidCastException here.
            var timeline = (State.EditedTimeline != null) ? (GoogleCalendarTimeline)State.EditedTimeline : null;

            if (timeline == null)  /* Adding new row */
            {
                CalendarList = await service.GetCalendarList(credentialKey);
            }
            else /* Editing existing row */
            {
                CalendarList = await service.GetCalendarList(timeline.TimelineKey);

                if (timeline.CalendarsToShow != null)
                {
                    // Only items whose Id appears in CalendarsToShow are checked; the others keep
                    // the state the service returned.
                    CalendarList.Each(x =>
                        { if (timeline.CalendarsToShow.Contains(x.Id)) x.IsChecked = true; });
                }
            }

            CalendarListVisible = true;

        }

        public override async Task<bool> CanMoveToNextPage()
        {
            // UpdateProperties changes bound properties and wizard state, so it is invoked on the
            // application dispatcher; StartNew wraps that synchronous call in a task.
            return await Task.Factory.StartNew(() => Application.Current.Dispatcher.Invoke(() => UpdateProperties()));
        }

        protected override void OnCancel()
        {
            // Acts only while authorization is running: it cancels the token and closes with
            // Cancel. At any other time it does nothing.
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                base.OnCloseRequested(MessageButtons.Cancel);
            }
        }


        private async Task<bool> GetCredentialsAsync(CancellationToken cancellationToken)
        {
            credential = await service.GetCredentialsAsync(credentialKey, cancellationToken);
            return credential != null;
        }

        private bool UpdateProperties()
        {
            // Hides the status first, so that a validation failure below can show it again.
            ConnectionStatusVisible = false;

            var timeline = (State.EditedTimeline != null) ? (GoogleCalendarTimeline) State.EditedTimeline : null;

            // A new timeline is built only once a credential exists; with neither an edited
            // timeline nor a credential, the method returns false and the wizard stays on this
            // page.
            if (timeline == null && credential != null)
            {
                timeline = (GoogleCalendarTimeline) timelineFactory.Create(
                    GoogleCalendarPlugin.SourceTypeName, GoogleCalendarPlugin.TimelineTypeName);
                timeline.SourceAddress = "";
                timeline.TimelineKey = credentialKey;
                timeline.SourceTypeName = GoogleCalendarPlugin.SourceTypeName;
            }
            else if (timeline == null)
            {
                return false;
            }

            timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current["ClientPlugins.Timelines.GoogleCalendar.Plugin.DefaultName"] : Title;
            // A fixed five-minute interval is set, which also overwrites the interval of an edited
            // timeline.
            timeline.UpdateInterval = TimeSpan.FromMinutes(5);

            // For example, if three calendars are listed and two are checked, CalendarsToShow
            // receives those two ids; if none is checked, an error is raised and the page stays
            // open.
            var selectedCalendars = CalendarList.Where(x => x.IsChecked).ToArray();
            if (!selectedCalendars.Any())
            {
                Error = new ArgumentException("Please select at least one calendar to show.");
                ConnectionStatusVisible = true;
                return false;
            }

            timeline.CalendarsToShow = selectedCalendars.Select(x => x.Id).ToArray();

            // Chooses between adding and updating based on whether the wizard started with an
            // existing timeline.
            if (State.EditedTimeline == null)
            {
                State.AddTimeline(timeline);
            }
            else
            {
                State.UpdateTimeline(timeline);
            }

            return true;
        }


        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // This is the only page, so there is no next page and IsLastPage is always true.
            return null;
        }

        public override bool IsLastPage
        {
            get { return true; }
        }
    }
}
