using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Util.Store;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar;

/// <summary>
/// Signs in per key and reads calendars and events from the Calendar API v3. Tokens are kept per
/// key in a folder under the plug-in's content folder.
/// </summary>
public class GoogleCalendarService(string contentDir)
{
    private const string ClientId = "000000000000-00000000000000000000000000000000.apps.googleusercontent.com";
    private const string ClientSecret = "";
    private const string ApiBaseUrl = "https://www.googleapis.com/calendar/v3/";
    private static readonly string[] Scopes = ["https://www.googleapis.com/auth/calendar.readonly"];
    private static readonly ClientSecrets Secrets = new() { ClientId = ClientId, ClientSecret = ClientSecret };
    private static readonly HttpClient HttpClient = new();
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private GoogleAuthorizationCodeFlow flow;

    // Created on first use, so registering the service touches no files.
    private GoogleAuthorizationCodeFlow Flow => flow ??= new GoogleAuthorizationCodeFlow(
        new GoogleAuthorizationCodeFlow.Initializer
        {
            ClientSecrets = Secrets,
            Scopes = Scopes,
            DataStore = new FileDataStore(Path.Combine(contentDir, "GoogleCalendarTokens"), true)
        });

    public Task<UserCredential> GetCredentialsAsync(string key, CancellationToken cancellationToken) =>
        GoogleWebAuthorizationBroker.AuthorizeAsync(Secrets, Scopes, key, cancellationToken, Flow.DataStore);

    public async Task<GoogleCalendarListItem[]> GetCalendarList(string key) =>
        (await GetAllPages<CalendarEntry>(await GetAccessToken(key), "users/me/calendarList"))
        .Select(c => new GoogleCalendarListItem { Id = c.Id, Title = c.SummaryOverride ?? c.Summary })
        .ToArray();

    public async Task<IEnumerable<GoogleCalendarEvents>> GetCalendarEvents(string key, DateTime from, DateTime to,
        string[] calendarIds)
    {
        var accessToken = await GetAccessToken(key);
        var result = new List<GoogleCalendarEvents>();
        // Asked calendars that the account no longer lists are skipped.
        foreach (var calendar in (await GetAllPages<CalendarEntry>(accessToken, "users/me/calendarList"))
                 .Where(c => calendarIds.Contains(c.Id)))
        {
            var events = await GetAllPages<EventEntry>(accessToken,
                $"calendars/{Uri.EscapeDataString(calendar.Id)}/events?singleEvents=true" +
                $"&timeMin={ToRfc3339(from)}&timeMax={ToRfc3339(to)}");
            var color = calendar.BackgroundColor;
            result.Add(new GoogleCalendarEvents(calendar.Id, calendar.SummaryOverride ?? calendar.Summary,
                ColorHelper.RgbValuesToColor(Convert.ToInt32(color[1..3], 16), Convert.ToInt32(color[3..5], 16),
                    Convert.ToInt32(color[5..7], 16)),
                events.Select(e => new GoogleCalendarEvent(e.Id, e.Summary, e.Location, e.Description,
                    e.Start.DateTime == null, ToTime(e.Start), ToTime(e.End))).ToArray()));
        }

        return result;
    }

    // Loads the stored token without prompting and refreshes it when it is stale.
    private async Task<string> GetAccessToken(string key)
    {
        var token = await Flow.LoadTokenAsync(key, CancellationToken.None)
                    ?? throw new InvalidOperationException("Not signed in to Google Calendar; authorize again.");
        return await new UserCredential(Flow, key, token).GetAccessTokenForRequestAsync();
    }

    private static async Task<List<T>> GetAllPages<T>(string accessToken, string path)
    {
        var items = new List<T>();
        string pageToken = null;
        do
        {
            var url = ApiBaseUrl + path + (pageToken == null ? "" :
                (path.Contains('?') ? "&" : "?") + "pageToken=" + Uri.EscapeDataString(pageToken));
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using var response = await HttpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            var page = JsonSerializer.Deserialize<Page<T>>(await response.Content.ReadAsStringAsync(), JsonOptions);
            items.AddRange(page.Items ?? []);
            pageToken = page.NextPageToken;
        } while (pageToken != null);

        return items;
    }

    private static string ToRfc3339(DateTime time) => Uri.EscapeDataString(
        new DateTimeOffset(time).ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture));

    // Timed events come in the calendar's own offset; local time keeps their .DateTime right here.
    private static DateTimeOffset ToTime(EventTime time) =>
        time.DateTime?.ToLocalTime() ?? new DateTimeOffset(time.Date.Value.ToDateTime(TimeOnly.MinValue));

    private record Page<T>(T[] Items, string NextPageToken);

    private record CalendarEntry(string Id, string Summary, string SummaryOverride, string BackgroundColor);

    private record EventEntry(string Id, string Summary, string Location, string Description, EventTime Start,
        EventTime End);

    private record EventTime(DateTimeOffset? DateTime, DateOnly? Date);
}
