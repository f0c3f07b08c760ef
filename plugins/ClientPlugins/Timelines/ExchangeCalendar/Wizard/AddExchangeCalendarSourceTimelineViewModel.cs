/*
 * Drives the wizard page that adds or edits an Office 365 calendar timeline. When editing,
 * OnViewLoaded fills the title and interval from the timeline, restores its stored credentials and
 * runs a connection test. That test refreshes the token and fetches today's calendar items, then
 * records the outcome in IsAuthSuccess and on the wizard container. CanMoveToNextPage refuses to
 * advance without a successful test. Once a test has succeeded, it copies the title, interval,
 * colour and credential data into a new or existing timeline and adds or updates it in the wizard
 * state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Authentication office365Authentication;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _passwordEncryption;
        private readonly GlobalAppSettings _globalAppSettings;
        /// <summary>
        /// True only while OnViewLoaded runs its test; the value is passed inverted to the token
        /// refresh.
        /// </summary>
        private bool _checkOnlyCredentials = false;
        /// <summary>
        /// Text of a whole number of seconds; CanMoveToNextPage resets anything that fails to parse
        /// to "3600".
        /// </summary>
        private string _updateInterval;
        private string _title;
        private bool _connectionStatusVisible;
        private bool _isAuthSuccess;
        private Exception _error;

        public DelegateCommand TestConnectionCommand { get; set; }

        public string UpdateInterval
        {
            get => _updateInterval;
            set
            {
                // Returning early on an equal value keeps PropertyChanged from firing when nothing
                // changed; the other setters follow the same pattern.
                if (_updateInterval == value)
                    return;

                _updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (_title == value)
                    return;

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => _connectionStatusVisible;
            set
            {
                if (_connectionStatusVisible == value)
                    return;

                _connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        public bool IsAuthSuccess
        {
            get => _isAuthSuccess;
            set
            {
                if (_isAuthSuccess == value)
                    return;

                _isAuthSuccess = value;
                OnPropertyChanged(nameof(IsAuthSuccess));
            }
        }

        public Exception Error
        {
            get => _error;
            set
            {
                // Exceptions are compared by reference, so setting the same instance again raises
                // no event.
                if (_error == value)
                    return;

                _error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        public AddExchangeCalendarSourceTimelineViewModel(
            ITimelineFactory timelineFactory, 
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365Authentication authentication,
            Office365CalendarService office365CalenderService,
            IPE passwordEncryption,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineFactory = timelineFactory;
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            office365Authentication = authentication;
            _office365CalenderService = office365CalenderService;
            _passwordEncryption = passwordEncryption;
            _globalAppSettings = globalAppSettings;
            this.Name = Translation.Current["Exchange365"];
            this.Title = Translation.Current["Exchange365"];
            // 3600 seconds, i.e. updates once an hour by default.
            UpdateInterval = "3600";
            HelpTopic = Finkit.ManicTime.Common.WebTopics.HelpAddExchangeTimeline;
            IsAuthSuccess = false;
            // With CanExecute fixed to true, the test can be run at any time.
            TestConnectionCommand = new DelegateCommand(ExecuteTestConnection)
            {
                CanExecute = true
            };
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            if (this.State.EditedTimeline != null)
            {
                var timeline = ((ExchangeCalendarTimeline)this.State.EditedTimeline);
                Title = string.IsNullOrEmpty(this.State.EditedTimeline.DisplayName) ? Translation.Current["Exchange365"] : this.State.EditedTimeline.DisplayName;
                // The stored credentials are loaded only when the timeline carries an access
                // token; otherwise the test runs with the credentials already held.
                if (timeline.AccessToken != null)
                {
                    _credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
                }
                // An interval of one hour becomes "3600".
                UpdateInterval = this.State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                // The flag is read before the test's first await, so restoring it right after the
                // call still affects this test.
                _checkOnlyCredentials = true;
                ExecuteTestConnection();
                _checkOnlyCredentials = false;
            }
        }
        /// <summary>
        /// async void: the caller does not wait for it, so every failure is caught inside and
        /// turned into state.
        /// </summary>
        private async void ExecuteTestConnection()
        {
            try
            {
                Error = null;
                ConnectionStatusVisible = false;
                // The argument is the inverse of _checkOnlyCredentials, so interactive sign-in is
                // allowed in every test but the first one made when editing. ConfigureAwait(false)
                // means later property setters may run off the UI thread.
                await office365Authentication.RefreshTokenSilentlyAsync(!_checkOnlyCredentials).ConfigureAwait(false);
                // The range runs from today's midnight to today's midnight; reaching the next line
                // is what proves the token works.
                var calendarItems = await _office365CalenderService.GetCalendarItems(Finkit.ManicTime.Shared.Clock.Now().Date, Finkit.ManicTime.Shared.Clock.Now().Date);
                IsAuthSuccess = true;
                WizardContainerModel.SuccessfulServerConnection = true;
            }
            catch (Exception e)
            {
                // Any failure is shown and logged, and both success flags are cleared so the page
                // cannot advance.
                Error = e;
                ApplicationLog.WriteError(e);
                ConnectionStatusVisible = true;
                IsAuthSuccess = false;      
                WizardContainerModel.SuccessfulServerConnection = false;
            }
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // The body runs on the UI thread through the dispatcher, while Task.Run keeps the
            // caller from blocking on that call.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
            {
                // An empty or non-numeric value such as "abc" becomes "3600", so int.Parse below
                // gets a value TryParse has already accepted.
                if (string.IsNullOrEmpty(UpdateInterval) || !Int32.TryParse(UpdateInterval, out _))
                {
                    UpdateInterval = "3600";
                }
                // A page cannot advance without a successful test; the status panel is shown
                // instead.
                if (!WizardContainerModel.SuccessfulServerConnection)
                {
                    ConnectionStatusVisible = true;
                    return false;
                }

                var timeline = this.State.EditedTimeline == null
                    ? (ExchangeCalendarTimeline)timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.SourceTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName)
                    : (ExchangeCalendarTimeline)this.State.EditedTimeline;
                timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current["Exchange365"] : Title;
                timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(UpdateInterval));
                timeline.Color = GetColor();
                timeline.AccessToken = _credentials.AccessToken;
                timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_credentials.ValidUntilUtc);
                // Each token cache byte is widened to an int, e.g. byte 255 becomes 255.
                timeline.SerializedTokenCache = _credentials.SerializedTokenCache.Select(b => (int)b).ToArray();
                timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;

                // A new timeline is added to the state, while an edited one is updated in place.
                if (this.State.EditedTimeline == null)
                    this.State.AddTimeline(timeline);
                else
                    this.State.UpdateTimeline(timeline);
                return true;
            }));
        }

        private int GetColor()
        {
            // An edited timeline keeps its colour; a new one gets RGB 252, 144, 5.
            if(this.State.EditedTimeline != null)
            {
                return ((ExchangeCalendarTimeline)this.State.EditedTimeline).Color;
            }
            return ColorHelper.RgbValuesToColor(252, 144, 5);
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // No page follows this one; IsLastPage reports true.
            return null;
        }

        public override bool IsLastPage => true;
    }

}
