/*
 * Holds the current Graph access token, its UTC expiry, the account user name and the serialized
 * token cache with its format name. Values come from the constructor, from an MSAL result through
 * SetGlobalCredentials, or from stored timeline options. The private setters mean only these
 * members can change them.
 */
using Microsoft.Identity.Client;
using System;
using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Credentials
    {
        internal DateTimeOffset ValidUntilUtc { get; private set; }

        internal string AccessToken { get; private set; }

        internal string Email { get; private set; }

        internal byte[] SerializedTokenCache { get; private set; }

        internal string SerializedTokenCacheFormat { get; private set; }
        
        /// <summary>
        /// SerializedTokenCacheFormat is not set here and stays null.
        /// </summary>
        public Office365Credentials(DateTimeOffset validUntilUtc, 
            string accessToken,
            string email,
            byte[] serializedTokenCache)
        {
            ValidUntilUtc = validUntilUtc;
            Email = email;
            SerializedTokenCache = serializedTokenCache;
            AccessToken = accessToken;
        }

        public Office365Credentials()
        {
        }

        public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache, 
            string serializedTokenCacheFormat)
        {
            // Converted to UTC so the stored value matches the property's UTC meaning.
            ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
            Email = authResult.Account.Username;
            SerializedTokenCache = serializedTokenCache;
            AccessToken = authResult.AccessToken;
            SerializedTokenCacheFormat = serializedTokenCacheFormat;
        }

        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            try
            {
                // An expiry string that cannot be parsed becomes MinValue, which is earlier than
                // any real time.
                ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
            }
            catch (FormatException)
            {
                ValidUntilUtc = DateTimeOffset.MinValue;
            }
            // Stored cache values are converted to bytes element by element. Email is not restored
            // here and keeps whatever value it had before.
            SerializedTokenCache = timeline.SerializedTokenCache.Select(i => (byte)i).ToArray();
            AccessToken = timeline.AccessToken;
            SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
        }
    }
}
