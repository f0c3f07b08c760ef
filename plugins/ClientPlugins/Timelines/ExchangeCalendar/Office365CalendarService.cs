/*
 * Fetches calendar items and the calendar time zone setting through DataAccessApi, after first
 * checking that the shared access token is fresh. Both public methods call RefreshToken, which
 * re-authenticates or silently refreshes when the token expires within two minutes. When a
 * timeline is passed, the renewed token data is copied into it and saved through the messaging
 * client.
 */
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarService
    {
        private readonly Office365Authentication _office365Authentication;
        private readonly Office365Credentials _globCredentials;
        private readonly TimelinesMessageClient _timelinesMessageClient;
        private readonly DataAccessApi _dataAccessApi;

        public Office365CalendarService(Office365Credentials globCredentials, Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient, DataAccessApi dataAccessApi)
        {
            _globCredentials = globCredentials;
            _office365Authentication = authentication;
            _timelinesMessageClient = timelinesMessageClient;
            _dataAccessApi = dataAccessApi;
        }

        public async Task<CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
        {
            // The token read on the next line may be the one RefreshToken just renewed, so the
            // await must finish first.
            await RefreshToken(timeline).ConfigureAwait(false);
            return await _dataAccessApi.GetCalendarItems(_globCredentials.AccessToken, from, to).ConfigureAwait(false);
        }

        public async Task<Office365TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline timeline = null)
        {
            await RefreshToken(timeline).ConfigureAwait(false);
            return await _dataAccessApi.GetCalendarTimeZoneSetting(_globCredentials.AccessToken).ConfigureAwait(false);
        }

        private async Task RefreshToken(ExchangeCalendarTimeline timeline)
        {
            // Refreshes two minutes early: with ValidUntilUtc at 10:01 and the time now 10:00,
            // 10:01 < 10:02, so a refresh runs.
            if (_globCredentials.ValidUntilUtc < DateTime.UtcNow.AddMinutes(2))
            {
                // Without a serialized token cache there is nothing to refresh silently, so a full
                // authentication runs instead.
                if (_globCredentials.SerializedTokenCache == null)
                    await _office365Authentication.AuthenticateAsync().ConfigureAwait(false);
                else
                    await _office365Authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);

                // The timeline is updated only when a refresh happened; while the token is still
                // valid, the timeline is left untouched.
                if (timeline != null)
                    StoreTokenInTimelineConfiguration(timeline);
            }
        }

        private void StoreTokenInTimelineConfiguration(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = _globCredentials.AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_globCredentials.ValidUntilUtc);
            // Each cache element is cast to int before it is stored on the timeline.
            timeline.SerializedTokenCache = _globCredentials.SerializedTokenCache.Select(_ => (int) _).ToArray();
            timeline.SerializedTokenCacheFormat = _globCredentials.SerializedTokenCacheFormat;

            // Blocks on .Result until the save finishes, then copies the returned timestamp back
            // onto the timeline.
            var result = _timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result;
            timeline.Timestamp = result.Timestamp;
        }
    }
}
