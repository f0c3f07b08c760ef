/*
 * Holds the application client id, the local redirect URI and the Microsoft Graph scopes used to
 * build the MSAL public client and to request tokens.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class AuthenticationConstants
    {
        public const string ClientId = "00000000-0000-0000-0000-000000000000";
        public const string ReplyUri = "http://localhost";

        public static string[] GraphScopes =
        [
            "user.read",
            "mailboxsettings.read",
            "calendars.readwrite",
            "offline_access"
        ];
    }
}
