// Stands in for the Exchange web service (EWS): FindItem on the calendar over HTTPS with Basic credentials, serving events from a file.
using System.Globalization;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class ExchangeStandIn
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace M = "http://schemas.microsoft.com/exchange/services/2006/messages";
    private static readonly XNamespace T = "http://schemas.microsoft.com/exchange/services/2006/types";

    /// <summary>Binds https://127.0.0.1:port (0 = a free port) with the certificate in certs/, starts serving and returns the running app.</summary>
    public static WebApplication Start(string eventsFile, string username, string password, int port = 0)
    {
        var certs = Path.Combine(AppContext.BaseDirectory, "certs");
        var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(certs, "localhost.crt"), Path.Combine(certs, "localhost.key"));
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(certificate)));
        builder.Logging.ClearProviders();
        var app = builder.Build();
        var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));

        app.MapPost("/EWS/Exchange.asmx", async (HttpContext context) =>
        {
            if (context.Request.Headers.Authorization != expected)
            {
                context.Response.Headers.WWWAuthenticate = "Basic realm=\"EWS\"";
                return Results.StatusCode(StatusCodes.Status401Unauthorized);
            }
            XElement findItem = null;
            try { findItem = (await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted)).Root?.Element(Soap + "Body")?.Element(M + "FindItem"); }
            catch (System.Xml.XmlException) { }
            var view = findItem?.Element(M + "CalendarView");
            var folder = (string)findItem?.Element(M + "ParentFolderIds")?.Element(T + "DistinguishedFolderId")?.Attribute("Id");
            if (view == null || folder != "calendar" || !TryParseUtc((string)view.Attribute("StartDate"), out var from) || !TryParseUtc((string)view.Attribute("EndDate"), out var to))
                return Answer(Error("ErrorInvalidRequest", "The request is invalid."));
            if (to < from)
                return Answer(Error("ErrorCalendarEndDateIsEarlierThanStartDate", "EndDate is earlier than StartDate"));

            var events = JsonNode.Parse(File.ReadAllText(eventsFile))!["value"]!.AsArray()
                .Select(e => (Event: e!, Start: ToUtc(e!["start"]!), End: ToUtc(e!["end"]!)))
                .Where(e => e.End > from && e.Start < to)
                .OrderBy(e => e.Start)
                .ToList();
            var max = (int?)view.Attribute("MaxEntriesReturned") ?? events.Count;

            return Answer(new XElement(M + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
                new XElement(M + "ResponseCode", "NoError"),
                new XElement(M + "RootFolder", new XAttribute("TotalItemsInView", events.Count), new XAttribute("IncludesLastItemInRange", events.Count <= max),
                    new XElement(T + "Items", events.Take(max).Select(e => new XElement(T + "CalendarItem",
                        new XElement(T + "ItemId", new XAttribute("Id", (string)e.Event["id"]!)),
                        new XElement(T + "Subject", (string)e.Event["subject"]),
                        e.Event["categories"] is JsonArray { Count: > 0 } categories ? new XElement(T + "Categories", categories.Select(c => new XElement(T + "String", (string)c))) : null,
                        new XElement(T + "Start", e.Start),
                        new XElement(T + "End", e.End),
                        new XElement(T + "IsAllDayEvent", (bool?)e.Event["isAllDay"] ?? false),
                        string.IsNullOrEmpty((string)e.Event["location"]?["displayName"]) ? null : new XElement(T + "Location", (string)e.Event["location"]!["displayName"])))))));
        });

        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    /// <summary>The address to put in EXCHANGE_EWS_URL: https://localhost:PORT/EWS/Exchange.asmx.</summary>
    public static string EndpointAddress(WebApplication app) => $"https://localhost:{new Uri(app.Urls.First()).Port}/EWS/Exchange.asmx";

    private static XElement Error(string code, string text) => new(M + "FindItemResponseMessage", new XAttribute("ResponseClass", "Error"),
        new XElement(M + "MessageText", text), new XElement(M + "ResponseCode", code), new XElement(M + "DescriptiveLinkKey", 0));

    private static IResult Answer(XElement message) => Results.Text(new XDocument(new XElement(Soap + "Envelope",
        new XAttribute(XNamespace.Xmlns + "s", Soap), new XAttribute(XNamespace.Xmlns + "m", M), new XAttribute(XNamespace.Xmlns + "t", T),
        new XElement(Soap + "Body", new XElement(M + "FindItemResponse", new XElement(M + "ResponseMessages", message))))).ToString(), "text/xml; charset=utf-8");

    // A date without an offset is UTC, as the web service takes it when no time zone is named.
    private static bool TryParseUtc(string value, out DateTime utc) => DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out utc);

    // An event time is a wall-clock time in the zone that it names (a Windows id such as "W. Europe Standard Time").
    private static DateTime ToUtc(JsonNode time) => TimeZoneInfo.ConvertTimeToUtc(
        DateTime.SpecifyKind(DateTime.Parse((string)time["dateTime"]!, CultureInfo.InvariantCulture), DateTimeKind.Unspecified),
        TimeZoneInfo.FindSystemTimeZoneById((string)time["timeZone"]!));
}
