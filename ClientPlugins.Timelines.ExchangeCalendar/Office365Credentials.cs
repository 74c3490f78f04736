/*
 * Holds the shared sign-in state: access token, expiry, user name and serialized token cache. It
 * is filled either from an MSAL authentication result or from values stored on a timeline. All
 * setters are private, so the two Set methods and the constructor are the only ways to change it.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Credentials
    {
        /// <summary>
        /// Kept in UTC: SetGlobalCredentials converts it, and the constructor's parameter is named
        /// as UTC.
        /// </summary>
        internal DateTimeOffset ValidUntil { get; private set; }
        internal string AccessToken { get; private set; }
        internal string Email { get; private set; }
        internal byte[] SerializedTokenCache { get; private set; }
        internal string SerializedTokenCacheFormat { get; private set; }

        public Office365Credentials(
            DateTimeOffset validUntilUtc,
            string accessToken,
            string email,
            byte[] serializedTokenCache)
        {
            ValidUntil = validUntilUtc;
            AccessToken = accessToken;
            Email = email;
            SerializedTokenCache = serializedTokenCache;
        }

        /// <summary>
        /// Leaves every property null or default until one of the Set methods runs.
        /// </summary>
        public Office365Credentials()
        {
        }

        /// <summary>
        /// Updates the global credentials with the provided access token.
        /// </summary>
        /// <param name="authResult">Authentication result DTO containing the access token to save.</param>
        /// <param name="serializedTokenCache">Serialized token cache for saving and refreshing in the future.</param>
        /// <param name="serializedTokenCacheFormat">Mark to indicate token cache format for easier future handling.</param>
        public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache, string serializedTokenCacheFormat)
        {
            ValidUntil = authResult.ExpiresOn.ToUniversalTime();
            AccessToken = authResult.AccessToken;
            // The account's Username becomes Email, and it is only ever set here and in the
            // constructor.
            Email = authResult.Account.Username;
            SerializedTokenCacheFormat = serializedTokenCacheFormat;
            SerializedTokenCache = serializedTokenCache;
        }
        
        /// <summary>
        /// Updates the global credentials with the provided timeline options.
        /// </summary>
        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            try
            {
                // Only a FormatException is handled; for example, a text such as "abc" gives
                // MinValue, which is earlier than any real expiry.
                ValidUntil = DateTimeOffset.Parse(timeline.ValidUntilUtc);
            }
            catch (System.FormatException)
            {
                ValidUntil = DateTimeOffset.MinValue;
            }
            // Email is not read from the timeline, so it keeps whatever value it had before.
            AccessToken = timeline.AccessToken;
            // Each element is cast to byte one by one to rebuild the array that NotifyBeforeAccess
            // later deserializes.
            SerializedTokenCache = timeline.SerializedTokenCache.Select(a => (byte)a).ToArray();
            SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
        }
    }
}
