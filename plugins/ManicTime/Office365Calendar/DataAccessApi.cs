using ManicTime.Office365Calendar.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ManicTime.Office365Calendar
{
    /// <summary>
    /// Reads the signed-in user's calendar through the Graph API, at the address in
    /// OFFICE365_GRAPH_URL when that is set.
    /// </summary>
    public class DataAccessApi
    {
        private const string DefaultBaseAddress = "https://graph.microsoft.com/v1.0/";

        private static readonly HttpClient Client = new HttpClient();

        // Event times carry no offset and belong to the zone named beside them, so they are kept
        // as read, with Kind Unspecified.
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Unspecified };

        public async Task<CalendarItem[]> GetCalendarItems(string accessToken, DateTime from, DateTime to)
        {
            var items = new List<CalendarItem>();
            var url = BaseAddress + "me/calendarView?startDateTime=" + Uri.EscapeDataString(ToUtcIso(from)) + "&endDateTime=" + Uri.EscapeDataString(ToUtcIso(to));
            while (url != null)
            {
                var page = await Get<CalendarViewPage>(accessToken, url).ConfigureAwait(false);
                items.AddRange(page.Value);
                url = page.NextLink;
            }
            return items.ToArray();
        }

        public Task<Office365TimeZone> GetCalendarTimeZoneSetting(string accessToken)
        {
            return Get<Office365TimeZone>(accessToken, BaseAddress + "me/mailboxSettings/timeZone");
        }

        private static string BaseAddress
        {
            get
            {
                var address = Environment.GetEnvironmentVariable("OFFICE365_GRAPH_URL");
                return string.IsNullOrEmpty(address) ? DefaultBaseAddress : address;
            }
        }

        private static string ToUtcIso(DateTime localTime)
        {
            return localTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture);
        }

        private static async Task<T> Get<T>(string accessToken, string url)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException($"Calendar request failed with {(int) response.StatusCode} ({response.StatusCode}): {body}", null, response.StatusCode);
                    return JsonConvert.DeserializeObject<T>(body, Settings);
                }
            }
        }

        private class CalendarViewPage
        {
            public CalendarItem[] Value { get; set; }

            [JsonProperty("@odata.nextLink")]
            public string NextLink { get; set; }
        }
    }
}
