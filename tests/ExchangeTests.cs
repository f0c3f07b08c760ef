/*
 * Runs the Exchange calendar source against local servers. GraphStandIn serves four events for a
 * mailbox in Tokyo time and accepts "token-1". ExchangeStandIn serves the legacy Exchange Web
 * Services path and checks a user name and password. A timeline file holds either a stored token
 * or credentials. The tests compare the host's text listings from the fetcher and the day view,
 * and its error replies, against fixed text.
 */
using Microsoft.AspNetCore.Builder;

public class ExchangeTests
{
    /// <summary>
    /// All times are UTC except the all-day Offsite, which spans two days in Tokyo time. Review
    /// falls on the second day.
    /// </summary>
    private const string Events = """
        {"value":[
          {"id":"1","subject":"Standup","isAllDay":false,"start":{"dateTime":"2026-12-14T00:30:00.0000000","timeZone":"UTC"},"end":{"dateTime":"2026-12-14T01:00:00.0000000","timeZone":"UTC"},"location":{"displayName":"Room 1"},"categories":["Team"]},
          {"id":"2","subject":"Late call","isAllDay":false,"start":{"dateTime":"2026-12-14T14:00:00.0000000","timeZone":"UTC"},"end":{"dateTime":"2026-12-14T16:00:00.0000000","timeZone":"UTC"}},
          {"id":"3","subject":"Offsite","isAllDay":true,"start":{"dateTime":"2026-12-14T00:00:00.0000000","timeZone":"Tokyo Standard Time"},"end":{"dateTime":"2026-12-16T00:00:00.0000000","timeZone":"Tokyo Standard Time"}},
          {"id":"4","subject":"Review","isAllDay":false,"start":{"dateTime":"2026-12-15T01:00:00.0000000","timeZone":"UTC"},"end":{"dateTime":"2026-12-15T02:00:00.0000000","timeZone":"UTC"}}
        ]}
        """;

    // The mailbox is in Tokyo (UTC+9): 00:30 UTC is 09:30 there, and the late call crosses the range's end.
    private const string FirstDay = """
        2026-12-14 09:30 - 2026-12-14 10:00  Standup - Room 1 [Team ]  [Exchange Calendar]  active
        2026-12-14 23:00 - 2026-12-15 00:00  Late call  [Exchange Calendar]  active
        2026-12-14 00:00 - 2026-12-15 00:00  Offsite  [Exchange Calendar]  inactive
        """;

    /// <summary>
    /// Static, so one Graph server serves every test, started with the events file, the accepted
    /// token and the mailbox time zone.
    /// </summary>
    private static readonly WebApplication Graph = GraphStandIn.Start(Loaded.WriteFile(Events), "token-1", "Tokyo Standard Time");

    /// <summary>
    /// The expiry is set an hour after the current time, so the stored token is still in date
    /// whenever the test runs.
    /// </summary>
    private static string Timeline(string token) => Loaded.WriteFile(
        $$"""{"AccessToken":"{{token}}","ValidUntilUtc":"{{DateTimeOffset.UtcNow.AddHours(1):o}}","SerializedTokenCache":[],"SerializedTokenCacheFormat":"MsalV3"}""");

    /// <summary>
    /// xUnit builds a new instance for each test, so the Graph URL is set again before every test.
    /// </summary>
    public ExchangeTests() => Environment.SetEnvironmentVariable("OFFICE365_GRAPH_URL", GraphStandIn.BaseAddress(Graph));

    [Fact]
    public void TheFetcherListsTheRangesMeetingsFromTheStoredToken()
    {
        var timeline = Timeline("token-1");

        // Over the second day, Late call (14:00–16:00 UTC, so 23:00–01:00 in Tokyo) shows only its
        // part after midnight. Review at 01:00 UTC shows as 10:00–11:00.
        Assert.Equal(FirstDay.ReplaceLineEndings(), Loaded.Shared.Run($"activities ManicTime/ExchangeCalendar {timeline} 2026-12-14 2026-12-15"));
        // The two-day all-day event is left out on its second day.
        Assert.Equal("""
            2026-12-15 00:00 - 2026-12-15 01:00  Late call  [Exchange Calendar]  active
            2026-12-15 10:00 - 2026-12-15 11:00  Review  [Exchange Calendar]  active
            """.ReplaceLineEndings(), Loaded.Shared.Run($"activities ManicTime/ExchangeCalendar {timeline} 2026-12-15 2026-12-16"));
    }

    [Fact]
    public void TheDayViewLoaderGivesTheSameMeetings() =>
        Assert.Equal(FirstDay.ReplaceLineEndings(), Loaded.Shared.Run($"dayview ManicTime/ExchangeCalendar {Timeline("token-1")} 2026-12-14T00:00 2026-12-15T00:00"));

    [Fact]
    public void ErrorsAreReportedThroughTheFetcherAndTheDayViewCallback()
    {
        var none = Loaded.WriteFile("{}");
        // An empty timeline file gives the same setup error through the fetcher and the day-view
        // path.
        Assert.Equal("error: Exception: Please set up connection", Loaded.Shared.Run($"activities ManicTime/ExchangeCalendar {none} 2026-12-14 2026-12-15"));
        Assert.Equal("error: Exception: Please set up connection", Loaded.Shared.Run($"dayview ManicTime/ExchangeCalendar {none} 2026-12-14T00:00 2026-12-15T00:00"));

        // A token the server does not accept comes back as a 401 with InvalidAuthenticationToken,
        // raised as HttpRequestException.
        var refused = Loaded.Shared.Run($"dayview ManicTime/ExchangeCalendar {Timeline("wrong")} 2026-12-14T00:00 2026-12-15T00:00");
        Assert.StartsWith("error: HttpRequestException:", refused);
        Assert.Contains("401", refused);
        Assert.Contains("InvalidAuthenticationToken", refused);
    }

    [Fact]
    public void ALegacyTimelineFetchesThroughTheExchangeWebService()
    {
        // Times in the machine's own zone, which the legacy path converts to.
        var zone = TimeZoneInfo.Local.Id;
        // Every zone in the events is replaced with the local zone, so after conversion the times
        // show just as written.
        var events = Loaded.WriteFile(Events.Replace("\"UTC\"", $"\"{zone}\"").Replace("Tokyo Standard Time", zone));
        var exchange = ExchangeStandIn.Start(events, "ann", "secret");
        // Points the legacy path at the local Exchange Web Services server.
        Environment.SetEnvironmentVariable("EXCHANGE_EWS_URL", ExchangeStandIn.EndpointAddress(exchange));

        // Offsite is cut off at the range's end, and it comes first here, unlike in the Graph
        // listing.
        Assert.Equal("""
            2026-12-14 00:00 - 2026-12-15 00:00  Offsite  [Exchange Calendar]  inactive
            2026-12-14 00:30 - 2026-12-14 01:00  Standup - Room 1 [Team ]  [Exchange Calendar]  active
            2026-12-14 14:00 - 2026-12-14 16:00  Late call  [Exchange Calendar]  active
            """.ReplaceLineEndings(),
            Loaded.Shared.Run($"activities ManicTime/ExchangeCalendar {Loaded.WriteFile("""{"Username":"ann","Password":"secret"}""")} 2026-12-14 2026-12-15"));

        // A wrong password comes back as MessageSecurityException mentioning "unauthorized".
        var refused = Loaded.Shared.Run($"activities ManicTime/ExchangeCalendar {Loaded.WriteFile("""{"Username":"ann","Password":"wrong"}""")} 2026-12-14 2026-12-15");
        Assert.StartsWith("error: MessageSecurityException:", refused);
        Assert.Contains("unauthorized", refused);
    }
}
