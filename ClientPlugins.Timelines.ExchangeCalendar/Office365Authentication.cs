/*
 * Holds the flow that signs a user in to Microsoft Graph through MSAL and keeps the token cache as
 * bytes between runs. The shared Office365Credentials object is both the source of the stored
 * cache and where each new token and cache are written. RefreshTokenSilentlyAsync seeds the
 * serializedTokenCache field from those credentials. The before-access hook loads that field into
 * MSAL, and the after-access hook copies MSAL's changed cache back into it. SetGlobalCredentials
 * then receives the token together with that field.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Authentication
    {
        public Office365Authentication(Office365Credentials globalCredentials) =>
            this.globalCredentials = globalCredentials;

        public async Task AuthenticateAsync()
        {
            // A new client is built on each call, and no before-access hook is set here, so
            // interactive sign-in starts without loading the stored cache.
            var app = PublicClientApplicationBuilder
                .Create(PluginResources.GetAppString("PublicClientId"))
                .WithRedirectUri(PluginResources.GetAppString("LandingUrl"))
                .Build();
            app.UserTokenCache.SetAfterAccess(NotifyAfterAccess);
            var authResult = await app.AcquireTokenInteractive(new[] { "https://graph.microsoft.com/.default" }).ExecuteAsync();
            globalCredentials.SetGlobalCredentials(authResult, serializedTokenCache, SerializedTokenCacheFormat);
        }
        
        /// <summary>
        /// Try to silently re-authenticate using an existing refresh token from the cache.
        /// If silent authentication fails, it further tries a full OAuth authorization flow.
        /// </summary>
        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
        {
            // Must run before the client is built, because NotifyBeforeAccess reads this field
            // when MSAL first touches the cache.
            serializedTokenCache = globalCredentials.SerializedTokenCache;
            if (shouldAuthenticate)
            {
                await AuthenticateAsync().ConfigureAwait(false);
            }
            else
            {
                try
                {
                    var app = PublicClientApplicationBuilder
                        .Create(PluginResources.GetAppString("PublicClientId"))
                        .WithRedirectUri(PluginResources.GetAppString("LandingUrl"))
                        .Build();
                    // Registered before GetAccountsAsync so that the account list comes from the
                    // stored cache.
                    app.UserTokenCache.SetBeforeAccess(NotifyBeforeAccess);

                    var accounts = await app.GetAccountsAsync().ConfigureAwait(false);
                    // The after-access hook is only attached at this point, so listing accounts
                    // does not serialize the cache; the silent token call that follows does.
                    app.UserTokenCache.SetAfterAccess(NotifyAfterAccess);
                    
                    // Uses the first cached account; if the loaded cache holds none,
                    // FirstOrDefault passes null.
                    var authResult = await app.AcquireTokenSilent(new[] { "https://graph.microsoft.com/.default" }, accounts.FirstOrDefault()).ExecuteAsync();
                
                    globalCredentials.SetGlobalCredentials(authResult, serializedTokenCache, SerializedTokenCacheFormat);
                }
                catch (MsalUiRequiredException)
                {
                    // Silent user token refresh not authorized, try using another mechanism.
                    await AuthenticateAsync().ConfigureAwait(false);
                }
                catch (Exception exc)
                {
                    // Any failure other than the UI-required case is only logged, and the shared
                    // credentials keep their previous values.
                    ApplicationLog.WriteError(exc);
                }
            }
        }
        
        private void NotifyBeforeAccess(TokenCacheNotificationArgs args)
        {
            // A null field means nothing was stored, and MSAL proceeds with its own empty cache.
            if (serializedTokenCache != null)
            {
                // The false argument tells MSAL not to clear existing entries before loading.
                try
                {
                    // First try to deserialize auth token cache in the MSALv3 format.
                    args.TokenCache.DeserializeMsalV3(serializedTokenCache, false);
                }
                catch (Exception exc)
                {
                    ApplicationLog.WriteError(exc);
                    try
                    {
                        // If MSALv3 deserialization fails, try to deserialize from the ADALv3 format.
                        args.TokenCache.DeserializeAdalV3(serializedTokenCache);
                    }
                    catch (Exception excNested)
                    {
                        ApplicationLog.WriteError(excNested);
                    }
                }
            }
        }

        /// <summary>
        /// If MSAL reports no change, the field keeps its earlier bytes, which are still passed on
        /// to SetGlobalCredentials.
        /// </summary>
        void NotifyAfterAccess(TokenCacheNotificationArgs args)
        {
            // HasStateChanged will be true if new tokens entered the cache.
            if (args.HasStateChanged)
                serializedTokenCache = args.TokenCache.SerializeMsalV3();
        }

        private readonly Office365Credentials globalCredentials;
        private byte[] serializedTokenCache;
        /// <summary>
        /// The label saved with the credentials; it matches the SerializeMsalV3 output that
        /// NotifyAfterAccess writes.
        /// </summary>
        const string SerializedTokenCacheFormat = @"MsalV3";
    }
}
