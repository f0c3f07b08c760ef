// Stands in for Microsoft Graph's calendar endpoints (calendar view and mailbox time zone), serving events from a file.
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

public static class GraphStandIn
{
    /// <summary>Binds http://127.0.0.1:port (0 = a free port), starts serving and returns the running app.</summary>
    public static WebApplication Start(string eventsFile, string token, string mailboxTimeZone = "UTC", int port = 0)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        var app = builder.Build();

        app.Use(async (context, next) =>
        {
            if (context.Request.Headers.Authorization != "Bearer " + token)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsJsonAsync(new { error = new { code = "InvalidAuthenticationToken", message = "Access token is invalid." } });
                return;
            }
            await next(context);
        });

        // Graph also sends @odata.context beside value; this stub sends value alone.
        app.MapGet("/v1.0/me/mailboxSettings/timeZone", () => Results.Json(new { value = mailboxTimeZone }));

        app.MapGet("/v1.0/me/calendarView", (HttpRequest request) =>
        {
            // Without startDateTime or endDateTime, Parse throws and the request fails with a
            // server error; Graph answers 400.
            var from = DateTime.Parse(request.Query["startDateTime"]!, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            var to = DateTime.Parse(request.Query["endDateTime"]!, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            var top = int.TryParse(request.Query["$top"], out var t) ? t : 10;
            var skip = int.TryParse(request.Query["$skip"], out var s) ? s : 0;

            var events = JsonNode.Parse(File.ReadAllText(eventsFile))!["value"]!.AsArray()
                .Where(e => ToUtc(e!["end"]!) > from && ToUtc(e!["start"]!) < to)
                .ToList();

            // Times go out as the file writes them; the stub ignores the Prefer outlook.timezone
            // header and $select, while Graph gives UTC unless that header names a zone.
            var page = new JsonObject { ["value"] = new JsonArray(events.Skip(skip).Take(top).Select(e => e!.DeepClone()).ToArray()) };
            if (skip + top < events.Count)
            {
                var query = QueryString.Create(request.Query.Where(q => q.Key != "$top" && q.Key != "$skip")
                    .Append(new("$top", top.ToString())).Append(new("$skip", (skip + top).ToString())));
                page["@odata.nextLink"] = $"{request.Scheme}://{request.Host}{request.PathBase}{request.Path}{query}";
            }
            return Results.Text(page.ToJsonString(), "application/json");
        });

        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    /// <summary>The address to put in OFFICE365_GRAPH_URL, e.g. http://127.0.0.1:PORT/v1.0/.</summary>
    public static string BaseAddress(WebApplication app) => app.Urls.First().TrimEnd('/') + "/v1.0/";

    // An event time is a wall-clock time in the zone that it names (a Windows id such as "W. Europe Standard Time").
    private static DateTime ToUtc(JsonNode time)
    {
        var wallClock = DateTime.Parse((string)time["dateTime"]!, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(wallClock, DateTimeKind.Unspecified), TimeZoneInfo.FindSystemTimeZoneById((string)time["timeZone"]!));
    }
}
