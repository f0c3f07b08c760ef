/*
 * Fetches calendar entries for a date range from an Exchange Web Services endpoint using a
 * username and password. The public method builds a fresh SOAP client with Basic authentication
 * and a calendar view capped at 50 entries. It then hands both to the private overload. That
 * overload wraps the view in a FindItem request against the calendar folder, checks the first
 * response message, and returns its items. No state is kept between calls.
 */
using Exchange365WS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExchangeCalendarService
    {
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            // Web-service endpoint from EXCHANGE_EWS_URL, the Office 365 one by default; Basic
            // credentials go over HTTPS because the security mode is Transport.
            var uri = new Uri(Environment.GetEnvironmentVariable("EXCHANGE_EWS_URL") ?? "https://outlook.office365.com/EWS/Exchange.asmx");

            var basicBinding = new BasicHttpBinding();
            basicBinding.Security.Mode = BasicHttpSecurityMode.Transport;
            basicBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
            var endpointAddress = new EndpointAddress(uri);

            var client = new ExchangeServicePortTypeClient(basicBinding, endpointAddress);

            client.ClientCredentials.UserName.UserName = username;
            client.ClientCredentials.UserName.Password = password;

            var calendarView = new CalendarViewType()
            {
                StartDate = from,
                EndDate = to,
            };

            // The server returns at most 50 entries for the range; the Specified flag must be set,
            // or the serializer leaves the limit out of the request.
            calendarView.MaxEntriesReturned = 50;
            calendarView.MaxEntriesReturnedSpecified = true;

            return GetCalendarItems(client, calendarView);

        }

        /// <summary>
        /// Sends one FindItem call and turns a non-success reply into an exception, so callers only
        /// ever see items or a thrown error.
        /// </summary>
        private static IEnumerable<CalendarItemType> GetCalendarItems(ExchangeServicePortTypeClient client, CalendarViewType calView)
        {
            var findItem = new FindItemType();

            findItem.Item = calView;
            findItem.ItemShape = new ItemResponseShapeType()
            {
                BaseShape = DefaultShapeNamesType.Default
            };
            // A distinguished folder with no mailbox given refers to the calendar of the account
            // whose credentials the client carries.
            findItem.ParentFolderIds = new BaseFolderIdType[] { new DistinguishedFolderIdType() };
            ((DistinguishedFolderIdType)findItem.ParentFolderIds[0]).Id = DistinguishedFolderIdNameType.calendar;
            findItem.Traversal = ItemQueryTraversalType.Shallow;

            // Only the FindItem body is filled in; every other request argument is left null or
            // default.
            var response = client.FindItem(new FindItemRequest(null, null, null, null, default(DateTimePrecisionType), null, findItem));

            // The request names a single folder, so only the first response message is inspected;
            // its code and text become the exception message.
            if (response.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
                throw new Exception($"{response.FindItemResponse1.ResponseMessages.Items[0].ResponseCode}: {response.FindItemResponse1.ResponseMessages.Items[0].MessageText}");

            // For a calendar view the root folder's Item holds an array of real items, which is
            // cast here to reach them.
            var root = (ArrayOfRealItemsType)((FindItemResponseMessageType)response.FindItemResponse1.ResponseMessages.Items[0]).RootFolder.Item;

            // No entries in the range gives null Items; an empty array is returned so callers can
            // enumerate without a null check.
            if (root.Items == null)
                return new CalendarItemType[0];

            // Cast is lazy, so each element is converted only as the caller enumerates the result.
            return root.Items.Cast<CalendarItemType>();
        }
    }
}
