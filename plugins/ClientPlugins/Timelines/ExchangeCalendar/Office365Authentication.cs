/*
 * Gets Microsoft Graph access tokens through MSAL and copies each result into a shared
 * Office365Credentials object. RefreshTokenSilentlyAsync loads the stored serialized cache into
 * the TokenCache field. It then builds a public client whose before-access callback hands that
 * cache to MSAL and whose after-access callback captures any change, and tries a silent
 * acquisition. The interactive AuthenticateAsync path runs when the caller asks for it or when
 * MSAL reports that user interaction is required. After a successful acquisition, the token,
 * expiry, user name and latest cache bytes are written to the credentials.
 */
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Authentication
    {
        private const string CurrentSupportedTokenCacheFormat = "MsalV3";
        private readonly Office365Credentials GlobalCredentials;
        /// <summary>
        /// Serialized MSAL cache shared between the callbacks and the credentials: LoadTokenCache
        /// reads it and SaveTokenCache replaces it.
        /// </summary>
        private byte[] TokenCache;

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            GlobalCredentials = globalCredentials;
        }

        public async Task AuthenticateAsync()
        {
            IPublicClientApplication publicClientApp = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                .WithRedirectUri(AuthenticationConstants.ReplyUri)
                .WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount, true)
                .Build();

            // Only the after-access callback is set here, so sign-in starts from an empty MSAL
            // cache and its result overwrites TokenCache; if the cache state does not change, the
            // bytes already held are passed on unchanged.
            publicClientApp.UserTokenCache.SetAfterAccess(SaveTokenCache);

            AuthenticationResult authResult = 
                await publicClientApp.AcquireTokenInteractive(AuthenticationConstants.GraphScopes)
                .ExecuteAsync();

            GlobalCredentials.SetGlobalCredentials(authResult, TokenCache, CurrentSupportedTokenCacheFormat);
        }

        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
        {
            try
            {
                // Read before the branch so that both paths start from the stored cache bytes.
                TokenCache = GlobalCredentials.SerializedTokenCache;

                if (shouldAuthenticate)
                {
                    await AuthenticateAsync().ConfigureAwait(false);
                    return;
                }

                IPublicClientApplication publicClientApp =
                    PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                    .WithRedirectUri(AuthenticationConstants.ReplyUri)
                    .Build();

                // Registered before GetAccountsAsync so that the account list comes from the
                // stored cache.
                publicClientApp.UserTokenCache.SetBeforeAccess(LoadTokenCache);

                var accounts = await publicClientApp.GetAccountsAsync().ConfigureAwait(false);

                publicClientApp.UserTokenCache.SetAfterAccess(SaveTokenCache);

                // With an empty cache FirstOrDefault gives null, and MSAL then throws
                // MsalUiRequiredException, which the catch turns into interactive sign-in.
                AuthenticationResult authResult = await publicClientApp
                    .AcquireTokenSilent(AuthenticationConstants.GraphScopes, accounts.FirstOrDefault())
                    .ExecuteAsync();

                GlobalCredentials.SetGlobalCredentials(authResult, TokenCache, CurrentSupportedTokenCacheFormat);
            }
            catch (Exception exception)
            {
                // Other failures are only logged and leave the credentials as they were; an
                // exception thrown by AuthenticateAsync here goes on to the caller.
                if (exception is MsalUiRequiredException)
                {
                    await AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    ApplicationLog.WriteError(exception);
                }
            }
        }

        private void LoadTokenCache(TokenCacheNotificationArgs args)
        {
            // Null means there is nothing to load. MSAL v3 format is tried first, with ADAL v3 as
            // the fallback; if both fail, the MSAL cache stays empty and the silent call will need
            // user interaction.
            if (TokenCache != null)
                try
                {
                    // The false argument keeps entries already in the MSAL cache instead of
                    // clearing them first.
                    args.TokenCache.DeserializeMsalV3(TokenCache, false);
                }
                catch (Exception exception)
                {
                    ApplicationLog.WriteError(exception);
                    try
                    {
                        args.TokenCache.DeserializeAdalV3(TokenCache);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.WriteError(ex);
                    }
                }
        }

        private void SaveTokenCache(TokenCacheNotificationArgs args)
        {
            // Serialized only when MSAL changed the cache, so reads with no change leave the held
            // bytes untouched.
            if (args.HasStateChanged)
                TokenCache = args.TokenCache.SerializeMsalV3();
        }
    }
}
